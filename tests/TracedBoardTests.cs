/*
 * Runs transfers through a board opened as BoardType.DUMMY, records them with its tracer, and
 * checks the trace as the parser, formatter, EDID decoder and plug-in read it. Each Transfer call
 * sends one MasterMessageList, so a TX followed by an RX in one call becomes a combined message
 * joined by a repeated start. The tracer records only transfers made after it is enabled.
 * ReceiveMessages appends only what arrived since its previous call.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using brabevex.I2cApi.DotNet;
using brabevex.I2cStudio;
using Xunit;

// Transfers of the stand-in board, traced and handed on as the library's callers do.
public class TracedBoardTests
{
	/// <summary>
	/// Data written to this address is read back by the tests below.
	/// </summary>
	static readonly I2cAddress Ram = new I2cAddress(0x50, false);

	static Board OpenBoard()
	{
		Board board = new Board("127.0.0.1", Board.GetSchedulerIpPort(), "");
		HardwareInfo hi = new HardwareInfo();
		hi.board_type = BoardType.DUMMY;
		hi.serial_number = 1;
		board.Open(hi);
		return board;
	}

	static void Transfer(Board board, params MasterMessage[] msgs)
	{
		MasterMessageList list = new MasterMessageList();
		foreach (MasterMessage msg in msgs)
			list.Add(msg);
		board.Master.TransferData(list);
	}

	static ArrayListByte Bytes(params byte[] bytes)
	{
		ArrayListByte list = new ArrayListByte();
		list.ByteArray = bytes;
		return list;
	}

	[Fact]
	public void TracedTransfersAreParsedAndFormatted()
	{
		using (Board board = OpenBoard())
		using (TracerMessageList msgs = new TracerMessageList())
		{
			board.Tracer.Enabled = true;
			Transfer(board, new MasterMessageTx(Ram, Bytes(0x10, 0xCA, 0xFE)));
			// Writing register byte 0x10 and then reading two bytes returns the CA FE stored by
			// the first transfer.
			Transfer(board, new MasterMessageTx(Ram, Bytes(0x10)), new MasterMessageRx(Ram, 2));
			board.Tracer.ReceiveMessages(msgs);
			// write: start, address, 3 bytes, stop; combined: start, address, 1 byte, start,
			// address, 2 bytes, stop
			Assert.Equal(14, msgs.Count);
			// The second transfer starts at message 6, after the first transfer's six frames.
			Assert.Equal(new[] { 0, 6 }, new[] { msgs.CombinedStartReferences[0], msgs.CombinedStartReferences[1] });

			ParsedTracerMessageList parsed = new ParsedTracerMessageList(msgs, 10);
			Assert.Equal(3, parsed.Count);
			Assert.Equal(2, parsed.GetCompleteMessage(1).Count);
			FormattedTraceData f = new FormattedTraceData(parsed, board.HardwareInfoOfOpenBoard);
			Assert.Equal("0x50", f.GetI2cAddress(2));
			Assert.Equal("CA FE", f.GetData(2));
			Assert.Contains("RX", f.GetFlags(2));
			// 4 bytes at 100 kHz: 4 x 9 bit-times of 10 us
			Assert.Equal("0.000360000", f.GetMsgTime(0));

			// nothing new since the last call
			board.Tracer.ReceiveMessages(msgs);
			Assert.Equal(14, msgs.Count);
		}
	}

	[Fact]
	public void EdidReadFromTheBoardIsDecoded()
	{
		byte[] block = new VesaData().RawData.ByteArray;
		using (Board board = OpenBoard())
		using (TracerMessageList msgs = new TracerMessageList())
		{
			ArrayListByte write = Bytes(0x00);
			for (int i = 0; i < block.Length; i++)
				write.Add(block[i]);
			Transfer(board, new MasterMessageTx(Ram, write));
			// The tracer is enabled only after the loading write, so the trace holds just the
			// readback, and complete message 0 is the write of 0x00 with its 128-byte read.
			board.Tracer.Enabled = true;
			Transfer(board, new MasterMessageTx(Ram, Bytes(0x00)), new MasterMessageRx(Ram, 128));
			board.Tracer.ReceiveMessages(msgs);
			ArrayList message = new ParsedTracerMessageList(msgs, 10).GetCompleteMessage(0);

			using (RichTextBox result = new RichTextBox())
			{
				new Edid().InterpretData(message, result);
				Assert.StartsWith("Header: 00 FF FF FF FF FF FF 00 (valid)\n", result.Text);
				Assert.EndsWith("(valid)\n", result.Text);
			}

			// the plug-in given the stand-in's hardware info has no licence for it
			PlugIn plugin = new PlugIn();
			plugin.HardwareInfo = board.HardwareInfoOfOpenBoard;
			plugin.UsedDevice = 0;
			using (RichTextBox result = new RichTextBox())
			{
				plugin.InterpretData(message, result);
				Assert.StartsWith("No license.", result.Text);
			}
		}
	}
}
