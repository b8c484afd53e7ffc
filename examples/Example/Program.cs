// Plays the callers of the libraries: a .NET program using i2capi_dotnet on the stand-in board,
// LabVIEW calling the wrapper, and the plug-in host loading the EDID plug-in.
using System;
using System.Windows.Forms;
using brabevex.I2cApi.DotNet;
using LptPort = brabevex.I2cApiLabview.LptPort;
using Labview = brabevex.I2cApiLabview.Labview;
using LabviewException = brabevex.I2cApiLabview.LabviewException;

namespace brabevex.Example
{
	public static class Program
	{
		public static int Main()
		{
			Console.WriteLine("I2C tool suite example");
			BoardExample();
			LabviewExample();
			return 0;
		}

		// i2capi_dotnet: opens the stand-in board, writes bytes to the RAM at 0x50 and reads
		// them back in one combined message.
		private static void BoardExample()
		{
			using (Board board = new Board("127.0.0.1", Board.GetSchedulerIpPort(), ""))
			{
				HardwareInfo hi = new HardwareInfo();
				hi.board_type = BoardType.DUMMY;
				hi.serial_number = 1;
				board.Open(hi);
				HardwareInfo open = board.HardwareInfoOfOpenBoard;
				Console.WriteLine("Board: " + open.board_type + ", serial " + open.serial_number);

				I2cAddress address = new I2cAddress(0x50, false);
				ArrayListByte data = new ArrayListByte();
				data.ByteArray = new byte[] { 0x10, 0xCA, 0xFE, 0x42 };
				MasterMessageList write = new MasterMessageList();
				MasterMessageTx tx = new MasterMessageTx(address, data);
				write.Add(tx);
				board.Master.Bitrate = 400000;
				board.Master.TransferData(write);
				Console.WriteLine("Wrote to " + address + ": " + Hex(data.ByteArray) + " (" + tx.BytesTransferred + " bytes acknowledged)");

				ArrayListByte pointer = new ArrayListByte();
				pointer.Add(0x10);
				MasterMessageList read = new MasterMessageList();
				MasterMessageRx rx = new MasterMessageRx(address, 3);
				read.Add(new MasterMessageTx(address, pointer));
				read.Add(rx);
				board.Master.TransferData(read);
				Console.WriteLine("Read from " + address + " at 0x10: " + Hex(rx.Data.ByteArray));

				// The tracer records from its start: an EDID block written to 0x50 is read back
				// and the formatted rows printed.
				TracerMessageList msgs = new TracerMessageList();
				board.Tracer.Enabled = true;
				ArrayListByte edid = new ArrayListByte();
				edid.Add(0x00);
				foreach (byte b in new brabevex.I2cStudio.VesaData().RawData.ByteArray)
					edid.Add(b);
				MasterMessageList write_edid = new MasterMessageList();
				write_edid.Add(new MasterMessageTx(address, edid));
				board.Master.TransferData(write_edid);
				ArrayListByte offset = new ArrayListByte();
				offset.Add(0x00);
				MasterMessageList read_edid = new MasterMessageList();
				read_edid.Add(new MasterMessageTx(address, offset));
				read_edid.Add(new MasterMessageRx(address, 128));
				board.Master.TransferData(read_edid);
				board.Tracer.ReceiveMessages(msgs);

				ParsedTracerMessageList parsed = new ParsedTracerMessageList(msgs, 10);
				FormattedTraceData rows = new FormattedTraceData(parsed, board.HardwareInfoOfOpenBoard);
				Console.WriteLine("Trace: flags | no. | address | length | absolute | idle | message time | data");
				for (int i = 0; i < parsed.Count; i++)
				{
					string row_data = rows.GetData(i);
					Console.WriteLine(rows.GetFlags(i) + " | " + rows.GetMessageNo(i) + " | " + rows.GetI2cAddress(i)
						+ " | " + rows.GetLength(i) + " | " + rows.GetAbsTime(i, 0) + " | " + rows.GetIdleTime(i)
						+ " | " + rows.GetMsgTime(i) + " | " + (row_data.Length > 23 ? row_data.Substring(0, 23) + " ..." : row_data));
				}

				// The plug-in host loads the EDID plug-in and hands it the last complete message.
				PlugIn plugin = new PlugIn();
				Console.WriteLine("Plug-in " + plugin.Version.major + "." + plugin.Version.minor + ": " + plugin.SupportedDevices[0]);
				plugin.HardwareInfo = board.HardwareInfoOfOpenBoard;
				plugin.UsedDevice = 0;
				using (RichTextBox result = new RichTextBox())
				{
					plugin.InterpretData(parsed.GetCompleteMessage(parsed.CompleteMessageCount - 1), result);
					Console.WriteLine(result.Text);
				}
				msgs.Dispose();
				board.Close();
			}
		}

		// LabVIEW calls the wrapper: the stand-in board has no LabVIEW licence, so Open refuses it.
		private static void LabviewExample()
		{
			Labview labview = new Labview();
			try
			{
				labview.Open(brabevex.I2cApiLabview.BoardType.DUMMY, 1, "127.0.0.1", Board.GetSchedulerIpPort(), "", LptPort.OFF);
			}
			catch (LabviewException e)
			{
				Console.WriteLine("Labview.Open: " + e.Message);
			}
			Console.WriteLine("Labview.IsOpen: " + labview.IsOpen);
			labview.Close();
		}

		private static string Hex(byte[] bytes)
		{
			return BitConverter.ToString(bytes).Replace("-", " ");
		}
	}
}
