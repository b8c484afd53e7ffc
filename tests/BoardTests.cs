/*
 * Drives a DUMMY board opened through the scheduler on the local host. It runs plain I2C master
 * transfers and SMBus messages against a RAM slave at 7-bit 0x50, then reads the board's ADC
 * record of SCL and SDA, which Sample turns back into bus text with Decode so each test can check
 * the framing byte by byte. The RAM keeps a pointer: the first byte written sets it, and every
 * byte read or written after that moves it on. Several tests rely on this to read back what an
 * earlier transfer left. Each test opens its own board in a using block.
 */
using System;
using System.Collections;
using System.Text;
using brabevex.I2cApi.DotNet;
using Xunit;

public class BoardTests
{
	static readonly I2cAddress Ram = new I2cAddress(0x50, false);

	static Board OpenBoard()
	{
		Board board = new Board("127.0.0.1", Board.GetSchedulerIpPort(), "");
		board.Open(Info(BoardType.DUMMY, 1));
		return board;
	}

	static HardwareInfo Info(BoardType type, ushort serial, string ip_address = "127.0.0.1")
	{
		HardwareInfo hi = new HardwareInfo();
		hi.board_type = type;
		hi.serial_number = serial;
		hi.ip_address = ip_address;
		return hi;
	}

	static ArrayListByte Bytes(params byte[] bytes)
	{
		ArrayListByte list = new ArrayListByte();
		list.ByteArray = bytes;
		return list;
	}

	/// <summary>
	/// All messages go into one list and one TransferData call, which is what lets a Tx followed by
	/// an Rx to the same address become a single message with a repeated start.
	/// </summary>
	static void Transfer(Board board, params MasterMessage[] msgs)
	{
		MasterMessageList list = new MasterMessageList();
		foreach (MasterMessage msg in msgs)
			list.Add(msg);
		board.Master.TransferData(list);
	}

	static byte[] ReadRam(Board board, byte pointer, uint count)
	{
		MasterMessageRx rx = new MasterMessageRx(Ram, count);
		Transfer(board, new MasterMessageTx(Ram, Bytes(pointer)), rx);
		return rx.Data.ByteArray;
	}

	// Samples the lines of the last transfer at four samples a bit (100 kHz, 400 kS/s) and
	// decodes them: S / Sr / P, and each byte with + for ACK, - for NACK.
	static string Sample(Board board, int pretrigger, bool stop, bool nack, AdcData data = null)
	{
		// Passing in an AdcData lets a test inspect the raw samples after decoding; Start and
		// TransferData have finished on return, as the completion flags asserted below show.
		data = data ?? new AdcData();
		board.Adc.SamplingRate = 400000;
		board.Adc.PreTrigger = pretrigger;
		board.Adc.UseStartAsTrigger = false;
		board.Adc.UseStopAsTrigger = stop;
		board.Adc.UseAckAsTrigger = false;
		board.Adc.UseNackAsTrigger = nack;
		board.Adc.Start();
		Assert.True(board.Adc.SamplingCompleted);
		board.Adc.TransferData(data);
		Assert.True(board.Adc.TransmissionCompleted);
		return Decode(data.data_scl.ByteArray, data.data_sda.ByteArray);
	}

	/// <summary>
	/// Compares each sample with the previous one. SDA falling while SCL stays high prints S, or Sr
	/// after an earlier START, and SDA rising while SCL stays high prints P. Each rising SCL edge
	/// takes one SDA bit: the first eight form a byte MSB first and the ninth is its acknowledge,
	/// low for + and high for -. Because n++ &lt; 8 holds for edges 0 to 7, the edge where n
	/// reaches 8 prints the byte and resets both counters. Bits 1,0,1,0,0,0,0,0 and a low ninth bit
	/// print A0+.
	/// </summary>
	static string Decode(byte[] scl, byte[] sda)
	{
		StringBuilder sb = new StringBuilder();
		int bits = 0, n = 0;
		bool started = false;
		for (int i = 1; i < scl.Length; i++) {
			bool c0 = scl[i - 1] != 0, c1 = scl[i] != 0, d0 = sda[i - 1] != 0, d1 = sda[i] != 0;
			if (c0 && c1 && d0 && !d1) {
				sb.Append(started ? "Sr " : "S ");
				started = true;
				bits = n = 0;
			} else if (c0 && c1 && !d0 && d1) {
				sb.Append("P");
				started = false;
			} else if (!c0 && c1) {
				if (n++ < 8)
					bits = (bits << 1) | (d1 ? 1 : 0);
				else {
					sb.AppendFormat("{0:X2}{1} ", bits, d1 ? "-" : "+");
					bits = n = 0;
				}
			}
		}
		return sb.ToString();
	}

	[Fact]
	public void OpenReportsTheDummyBoardAndRefusesAnyOther()
	{
		using (Board board = OpenBoard()) {
			Assert.True(board.IsOpen);
			HardwareInfo hi = board.HardwareInfoOfOpenBoard;
			Assert.Equal(BoardType.DUMMY, hi.board_type);
			Assert.Equal(1, hi.serial_number);
			Assert.Equal(50000000u, hi.timestamp_timebase);
			Assert.NotEqual(uint.MaxValue, hi.adc_max_pretrigger);
			Assert.False(hi.tracer_frame || hi.software_licenses.labview || hi.software_licenses.ird);
			Assert.Equal("127.0.0.1", hi.ip_address);
			board.Close();
			Assert.False(board.IsOpen);

			// serial number 0 opens the first board of the type
			board.Open(Info(BoardType.DUMMY, 0));
			Assert.Equal(1, board.HardwareInfoOfOpenBoard.serial_number);
			board.Close();

			// A type with no board, or a DUMMY serial that is not present, throws
			// ExceptionBoardNotFound and leaves the board closed; the message names the requested
			// type.
			brabevex.I2cApi.DotNet.Exception e = Assert.Throws<ExceptionBoardNotFound>(() => board.Open(Info(BoardType.TRACII_XL, 1)));
			Assert.Contains("TRACII_XL", e.Message);
			Assert.Throws<ExceptionBoardNotFound>(() => board.Open(Info(BoardType.DUMMY, 2)));
			Assert.False(board.IsOpen);
		}
	}

	[Fact]
	public void AreBoardsAvailableAnswersOneFlagPerBoard()
	{
		BoardRemote remote = new BoardRemote();
		BoardRemote.Scheduler local = (BoardRemote.Scheduler)Assert.Single(remote.SchedulerList);
		Assert.Equal("127.0.0.1", local.remote_address);
		Assert.Equal(3000, local.remote_port);
		// the local entry keeps neither a password nor another port once a board is looked up on it
		local.password = "secret";
		local.remote_port = 1234;

		ArrayList boards = new ArrayList {
			Info(BoardType.DUMMY, 1), Info(BoardType.TRACII_XL, 1), Info(BoardType.DUMMY, 2),
			Info(BoardType.DUMMY, 1, "192.0.2.7"), Info(BoardType.DUMMY, 1),
		};
		// status starts with two stale entries; after the call it holds one flag per board in list
		// order, and the second stale true has become false.
		ArrayList status = new ArrayList { true, true };
		remote.AreBoardsAvailable(boards, status);
		// A different ip_address or a repeated entry does not turn DUMMY 1 false here, while the
		// TRACII_XL and DUMMY serial 2 entries come back false.
		Assert.Equal(new object[] { true, false, false, true, true }, status.ToArray());
		Assert.Equal("", local.password);
		Assert.Equal(3000, local.remote_port);
	}

	[Fact]
	public void MasterWritesAndReadsBackInOneCombinedMessage()
	{
		using (Board board = OpenBoard()) {
			MasterMessageTx tx = new MasterMessageTx(Ram, Bytes(0x10, 0xCA, 0xFE, 0x42));
			Transfer(board, tx);
			Assert.Equal(4u, tx.BytesTransferred);

			// Tx then Rx to the same address: one message with a repeated start
			MasterMessageRx rx = new MasterMessageRx(Ram, 2);
			Transfer(board, new MasterMessageTx(Ram, Bytes(0x10)), rx);
			Assert.Equal(new byte[] { 0xCA, 0xFE }, rx.Data.ByteArray);
			// A0 and A1 are 0x50 shifted left with the write and read bit; the master NACKs the
			// last byte it reads.
			Assert.Equal("S A0+ 10+ Sr A1+ CA+ FE- P", Sample(board, 0, false, false));

			// an Rx alone reads on from the slave's pointer
			MasterMessageRx next = new MasterMessageRx(Ram, 1);
			Transfer(board, next);
			// The first read left the pointer at 0x12, two past 0x10, which holds 0x42 from the
			// first write.
			Assert.Equal(new byte[] { 0x42 }, next.Data.ByteArray);
			Assert.Equal("S A1+ 42- P", Sample(board, 0, false, false));

			// Tx then Rx to different addresses stay two messages
			MasterMessageRx other = new MasterMessageRx(new I2cAddress(0x51, false), 1);
			Transfer(board, new MasterMessageTx(Ram, Bytes(0x11)), other);
			// The record shows only the last message, the read from 0x51 whose address byte A3 is
			// NACKed; ReadRam then shows that the data at 0x11 is still 0xFE.
			Assert.Equal("S A3- P", Sample(board, 0, false, false));
			Assert.Equal(new byte[] { 0xFE }, ReadRam(board, 0x11, 1));
		}
	}

	[Fact]
	public void NackedAddressEndsOnlyItsOwnMessage()
	{
		using (Board board = OpenBoard()) {
			I2cAddress absent = new I2cAddress(0x51, false);
			MasterMessageTx lost = new MasterMessageTx(absent, Bytes(0x00, 0x11));
			// Both messages to the absent 0x51 start with stale values, 7 bytes transferred and a
			// 0x99 byte, so the asserts show that a NACK resets them to 0 and empty.
			lost.BytesTransferred = 7;
			MasterMessageRx nothing = new MasterMessageRx(absent, 2);
			nothing.Data.Add(0x99);
			MasterMessageTx kept = new MasterMessageTx(Ram, Bytes(0x00, 0x22));
			Transfer(board, lost, nothing, kept);
			Assert.Equal(0u, lost.BytesTransferred);
			Assert.Equal(0, nothing.Data.Count);
			Assert.Equal(2u, kept.BytesTransferred);
			Assert.Equal("S A0+ 00+ 22+ P", Sample(board, 0, false, false));
			Assert.Equal(new byte[] { 0x22 }, ReadRam(board, 0x00, 1));

			MasterMessageTx ten_bit = new MasterMessageTx(new I2cAddress(0x150, true), Bytes(0x00));
			Transfer(board, ten_bit);
			Assert.Equal(0u, ten_bit.BytesTransferred);
			// F2 is 11110, then bits 9 and 8 of 0x150 (01), then the write bit. No 10-bit slave
			// answers by default, so this first byte is NACKed.
			Assert.Equal("S F2- P", Sample(board, 0, false, false));
		}
	}

	[Fact]
	public void TenBitSlaveIsAddressedWithTwoBytesAndReadAfterARepeatedStart()
	{
		Board board = new Board("127.0.0.1", Board.GetSchedulerIpPort(), "");
		// The board picks up this variable's slave list when it opens. The old value is put back
		// right after Open, even if Open throws, so the other tests keep the default slaves.
		string slaves = Environment.GetEnvironmentVariable("I2CAPI_STUB_SLAVES");
		Environment.SetEnvironmentVariable("I2CAPI_STUB_SLAVES", "0x50, 0x150");
		try {
			board.Open(Info(BoardType.DUMMY, 1));
		} finally {
			Environment.SetEnvironmentVariable("I2CAPI_STUB_SLAVES", slaves);
		}
		using (board) {
			I2cAddress address = new I2cAddress(0x150, true);
			MasterMessageRx rx = new MasterMessageRx(address, 2);
			Transfer(board, new MasterMessageTx(address, Bytes(0x08, 0x01, 0x02)));
			Transfer(board, new MasterMessageTx(address, Bytes(0x08)), rx);
			Assert.Equal(new byte[] { 0x01, 0x02 }, rx.Data.ByteArray);
			// After Sr only the first address byte is repeated, now with the read bit, giving F3.
			Assert.Equal("S F2+ 50+ 08+ Sr F3+ 01+ 02- P", Sample(board, 0, false, false));
			Transfer(board, rx);
			// An Rx alone to a 10-bit address still sends F2 and 50 with the write bit before the
			// repeated start.
			Assert.Equal("S F2+ 50+ Sr F3+ 00+ 00- P", Sample(board, 0, false, false));
			// the 7-bit slave at 0x50 is another device than the 10-bit one at 0x050
			Assert.Equal(new byte[] { 0x00 }, ReadRam(board, 0x08, 1));
		}
	}

	[Fact]
	public void MasterAcceptsOnlyTheBoardsBitrates()
	{
		using (Board board = OpenBoard()) {
			// Bitrate accepts 0, 100, 400 and 1000 kHz, and BitrateHs accepts 3.4 MHz. 200 kHz
			// throws ExceptionMasterInvalidBitrate, and so does each property given the other
			// one's rate.
			foreach (uint rate in new uint[] { 0, 100000, 400000, 1000000 })
				board.Master.Bitrate = rate;
			board.Master.BitrateHs = 3400000;
			Assert.Throws<ExceptionMasterInvalidBitrate>(() => board.Master.Bitrate = 200000);
			Assert.Throws<ExceptionMasterInvalidBitrate>(() => board.Master.Bitrate = 3400000);
			Assert.Throws<ExceptionMasterInvalidBitrate>(() => board.Master.BitrateHs = 1000000);
		}
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void EverySmbusKindRunsOnTheSlaveRam(bool pec)
	{
		using (Board board = OpenBoard()) {
			SmbMaster smb = new SmbMaster(board);
			smb.TransferData(new SmbMasterMessageWriteByte(Ram, 0x20, 0x5A, pec));
			SmbMasterMessageReadByte read_byte = new SmbMasterMessageReadByte(Ram, 0x20, pec);
			smb.TransferData(read_byte);
			Assert.Equal(0x5A, read_byte.Data);

			smb.TransferData(new SmbMasterMessageWriteWord(Ram, 0x30, 0x1234, pec));
			SmbMasterMessageReadWord read_word = new SmbMasterMessageReadWord(Ram, 0x30, pec);
			smb.TransferData(read_word);
			Assert.Equal(0x1234, read_word.Data);
			// low byte first; a PEC byte is checked by the slave, not stored
			Assert.Equal(new byte[] { 0x34, 0x12, 0x00 }, ReadRam(board, 0x30, 3));

			SmbMasterMessageSendByte send = new SmbMasterMessageSendByte();
			// Built without an address, SendByte goes to 0x50, as its A0 shows. Its data byte sets
			// the RAM pointer to 0x20, so the ReceiveByte after it reads 0x5A back.
			send.Data = 0x20;
			send.WithPec = pec;
			smb.TransferData(send);
			// F8 is the CRC-8 with polynomial 0x07 over A0 and 20.
			Assert.Equal(pec ? "S A0+ 20+ F8+ P" : "S A0+ 20+ P", Sample(board, 0, false, false));
			SmbMasterMessageReceiveByte receive = new SmbMasterMessageReceiveByte();
			receive.WithPec = pec;
			smb.TransferData(receive);
			Assert.Equal(0x5A, receive.Data);

			smb.TransferData(new SmbMasterMessageBlockWrite(Ram, 0x40, Bytes(1, 2, 3), pec));
			// The RAM stores the count byte 03 at 0x40 like any other byte, so the block read gets
			// 3 as its count and then 1, 2, 3.
			SmbMasterMessageBlockRead block = new SmbMasterMessageBlockRead(Ram, 0x40, pec);
			smb.TransferData(block);
			Assert.Equal(new byte[] { 1, 2, 3 }, block.Data.ByteArray);

			// the process calls read on from where the RAM pointer stands after the write
			smb.TransferData(new SmbMasterMessageWriteWord(Ram, 0x62, 0x4321, pec));
			SmbMasterMessageCmdProcessCall call = new SmbMasterMessageCmdProcessCall();
			call.Command = 0x60;
			call.DataTx = 0xBEEF;
			call.WithPec = pec;
			// The call writes EF BE at 0x60 and 0x61, which leaves the pointer at 0x62, where the
			// word written before reads back as 0x4321.
			smb.TransferData(call);
			Assert.Equal(0x4321, call.DataRx);
			Assert.Equal(new byte[] { 0xEF, 0xBE }, ReadRam(board, 0x60, 2));

			smb.TransferData(new SmbMasterMessageBlockWrite(Ram, 0x73, Bytes(7, 8), pec));
			SmbMasterMessageBlockWriteRead write_read = new SmbMasterMessageBlockWriteRead();
			write_read.Command = 0x70;
			write_read.DataTx.Add(9);
			write_read.DataTx.Add(9);
			write_read.WithPec = pec;
			// Trace: the block write put 02 07 08 at 0x73 to 0x75, and the write part here stores
			// 02 09 09 at 0x70 to 0x72. The read therefore continues at 0x73 with count 2 and the
			// bytes 7 and 8.
			smb.TransferData(write_read);
			Assert.Equal(new byte[] { 7, 8 }, write_read.DataRx.ByteArray);
			// the PEC follows the last byte read; the master NACKs the last byte
			Assert.Equal(pec ? "S A0+ 70+ 02+ 09+ 09+ Sr A1+ 02+ 07+ 08+ 74- P" : "S A0+ 70+ 02+ 09+ 09+ Sr A1+ 02+ 07+ 08- P",
				Sample(board, 0, false, false));

			SmbMasterMessageQuickCommand quick = new SmbMasterMessageQuickCommand();
			foreach (bool tx in new[] { true, false }) {
				quick.TxDirection = tx;
				smb.TransferData(quick);
				Assert.Equal(tx ? "S A0+ P" : "S A1+ P", Sample(board, 0, false, false));
			}

			// an absent slave fails the transfer and leaves the message as it was
			SmbMasterMessageReadByte absent = new SmbMasterMessageReadByte(new I2cAddress(0x51, false), 0x20, pec);
			absent.Data = 0x77;
			Assert.Throws<ExceptionSmbTransfer>(() => smb.TransferData(absent));
			Assert.Equal(0x77, absent.Data);
		}
	}

	[Fact]
	public void SmbusRefusesTenBitAddresses()
	{
		I2cAddress ten_bit = new I2cAddress(0x050, true);
		Assert.Throws<ExceptionSmbI2cAddress>(() => new SmbMasterMessageWriteByte(ten_bit, 0, 0, false));
		SmbMasterMessageQuickCommand quick = new SmbMasterMessageQuickCommand();
		Assert.Throws<ExceptionSmbI2cAddress>(() => quick.Address = ten_bit);
		Assert.Equal(Ram, quick.Address);
	}

	[Fact]
	public void AdcSamplesFollowTheBitsOfTheLastTransfer()
	{
		using (Board board = OpenBoard()) {
			int sampled = 0, transmitted = 0;
			board.Adc.OnSamplingCompletion += adc => sampled++;
			board.Adc.OnTransmissionCompletion += adc => transmitted++;
			AdcData data = new AdcData();

			// no transfer yet: both lines idle high
			Assert.Equal("", Sample(board, 0, false, false, data));
			Assert.Equal(new[] { 1, 1 }, new[] { sampled, transmitted });
			Assert.All(data.data_scl.ByteArray, s => Assert.Equal(0xFF, s));
			Assert.All(data.data_sda.ByteArray, s => Assert.Equal(0xFF, s));

			Transfer(board, new MasterMessageTx(Ram, Bytes(0x00, 0x5A)));
			Assert.Equal("S A0+ 00+ 5A+ P", Sample(board, 0, false, false, data));
			Assert.Equal(new[] { 2, 2 }, new[] { sampled, transmitted });
			byte[] scl = data.data_scl.ByteArray, sda = data.data_sda.ByteArray;
			// a sample each quarter bit: START (SDA falls while SCL is high), then the MSB of 0xA0
			Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00, 0xFF, 0xFF }, Slice(scl, 0, 8));
			Assert.Equal(new byte[] { 0xFF, 0xFF, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0xFF }, Slice(sda, 0, 8));

			// STOP as trigger: 8 samples before it, then SDA rises while SCL is high and stays
			Assert.Equal("P", Sample(board, 8, true, false, data));
			scl = data.data_scl.ByteArray;
			sda = data.data_sda.ByteArray;
			// With 8 pretrigger samples the STOP sits at index 8: SCL is high from 7, and SDA
			// rises at 8 and stays high to the end.
			Assert.Equal(new byte[] { 0x00, 0xFF, 0xFF, 0xFF }, Slice(scl, 6, 4));
			Assert.Equal(new byte[] { 0x00, 0x00, 0xFF, 0xFF }, Slice(sda, 6, 4));
			Assert.DoesNotContain((byte)0x00, Slice(sda, 8, sda.Length - 8));

			// NACK as trigger: the last byte of a read; without one in the record, the record's start
			Transfer(board, new MasterMessageRx(Ram, 2));
			// 34 samples are eight and a half bit times before the NACK, which leaves only the
			// last byte's bits in the record, so Decode prints that byte, its NACK and the STOP.
			Assert.Equal("00- P", Sample(board, 34, false, true));
			Transfer(board, new MasterMessageTx(Ram, Bytes(0x00)));
			Assert.Equal("S A0+ 00+ P", Sample(board, 0, false, true));
		}
	}

	static byte[] Slice(byte[] a, int start, int count)
	{
		byte[] r = new byte[count];
		Array.Copy(a, start, r, 0, count);
		return r;
	}
}
