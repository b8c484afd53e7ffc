/*
 * Tests the IRD decoding chain from raw tracer messages to formatted strings. The messages come
 * either from a dummy board whose stub serves slaves at 0x50 and 0x51, or from a short text
 * notation built by Trace. Decoder parses them into messages, decodes each message against the IRD
 * devices mapped to its address, and formats registers, values and raw data. Registers and Values
 * flatten the formatter's per-message ArrayLists into one string per message, so each test can
 * compare a whole expected array. Map reads both data files afresh on every call, and can patch
 * one text of the I2C device file through a temporary copy to vary a single attribute.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using brabevex.I2cApi.DotNet;
using Xunit;
using Fmt = brabevex.I2cApi.DotNet.IrdTraceFormatter;

public class IrdDecodeTests
{
	/// <summary>
	/// The false flag gives a 7-bit address: the formatter reports the type of 0x50 as "7", while
	/// the 0x123 built from F2 23 shows "10".
	/// </summary>
	static readonly I2cAddress A50 = new I2cAddress(0x50, false), A51 = new I2cAddress(0x51, false);

	static string Data(string name)
	{
		// The IRD files are looked up in a data folder next to the test binaries.
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
	}

	// what the tests hand the decoder: behind the licence check
	static HardwareInfo Hw()
	{
		HardwareInfo hw = new HardwareInfo();
		// At 50 MHz, the 4500 ticks that Trace puts between tokens are 90 us each.
		hw.timestamp_timebase = 50000000;
		// Without this flag every device decodes as Unknown IC, as the licence test further down
		// shows with the board's own hardware info.
		hw.software_licenses.ird = true;
		return hw;
	}

	// 0x50: i2c_device.ird (or a variant of it with one text replaced), 0x51: smb_device.ird
	static IrdMap Map(string old_text = null, string new_text = null)
	{
		IrdMap map = new IrdMap();
		string file = Data("i2c_device.ird");
		// Only a patched variant needs a file of its own; the plain call maps the data file
		// directly.
		if (old_text != null)
		{
			string text = File.ReadAllText(file);
			// The check makes a replacement that no longer matches fail loudly, instead of the
			// test quietly running on the unchanged device.
			Assert.Contains(old_text, text);
			// A unique name keeps tests that run at once from writing to the same temporary file.
			file = Path.Combine(Path.GetTempPath(), "ird_decode_" + Guid.NewGuid().ToString("N") + ".ird");
			File.WriteAllText(file, text.Replace(old_text, new_text));
		}
		try
		{
			// The copy is deleted right after this call, so the variant tests rely on the device
			// being read from it here.
			map.SetIrdFile(A50, file);
		}
		finally
		{
			if (old_text != null)
				File.Delete(file);
		}
		map.SetIrdFile(A51, Data("smb_device.ird"));
		return map;
	}

	// A trace as the board records it, e.g. "S A0+ 10+ S A1+ 41- P": bytes in hex with
	// + for ACK and - for NACK, S start, P stop, PON SMBus power on.
	static TracerMessageList Trace(params string[] msgs)
	{
		// Every token becomes one message, with timestamps that start at 0 and step 4500 ticks per
		// token, S, P and PON included.
		TracerMessageList list = new TracerMessageList();
		ulong time = 0;
		// The strings are joined before splitting, so a caller may pass one frame per string, or
		// several frames in one string as message 5 of the pointer test does.
		foreach (string item in string.Join(" ", msgs).Split(' '))
		{
			TracerMessage m = new TracerMessage();
			m.timestamp = time;
			time += 4500;
			if (item == "S")
				m.type = TracerMessageType.MSG_FRAME_START;
			else if (item == "P")
				m.type = TracerMessageType.MSG_FRAME_STOP;
			else if (item == "PON")
				m.type = TracerMessageType.MSG_SMB_POWER_ON;
			else
			{
				m.type = TracerMessageType.MSG_FRAME_DATA;
				// A data token must be two hex digits followed by + or -: a shorter token throws
				// at item[2], and so does an empty one left by a double space.
				m.data.data = Convert.ToByte(item.Substring(0, 2), 16);
				m.data.confirmation = item[2] == '+' ? TracerMessageDataConfirmation.DATA_CONFIRMATION_ACK
				                                     : TracerMessageDataConfirmation.DATA_CONFIRMATION_NACK;
			}
			list.Add(m);
		}
		return list;
	}

	static Fmt Decoder(TracerMessageList list, IrdMap map, HardwareInfo hw = null)
	{
		// Unless a test passes the board's own info, the licensed Hw() is used.
		hw = hw ?? Hw();
		// The same hardware info goes to both the value list and the formatter, and the map to
		// both as well, so decoding and formatting see one device set.
		return new Fmt(new IrdTraceValueList(new ParsedTracerMessageList(list, 10), map, hw, 10), hw, map, 10);
	}

	static string Join(params string[] parts)
	{
		// Dropping null and empty parts keeps optional fields from leaving double spaces, e.g.
		// ("TX", "0x00", "Control", "01", "OK", "") gives "TX 0x00 Control 01 OK".
		return string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
	}

	// each message's registers and values as the formatter gives them, "|" between registers
	static string[] Registers(Fmt f, int count)
	{
		// Each entry is either a RegisterMessage or a RegisterMessageError; a message with no
		// entries, such as a pointer write alone, gives "".
		return Enumerable.Range(0, count).Select(i => string.Join(" | ", f.GetRegisterMsg(i).Cast<object>().Select(o =>
		{
			Fmt.RegisterMessage r = o as Fmt.RegisterMessage;
			if (r == null)
				return Join(((Fmt.RegisterMessageError)o).status, ((Fmt.RegisterMessageError)o).error_description);
			// An empty pec_status means no PEC was checked, so the label is left out rather than
			// printed as a bare "PEC".
			return Join(r.direction, r.reg_value, r.reg_name, r.value, r.status, r.pec_status == "" ? "" : "PEC " + r.pec_status);
		}))).ToArray();
	}

	static string[] Values(Fmt f, int count)
	{
		return Enumerable.Range(0, count).Select(i => string.Join(" | ", f.GetValueMsg(i).Cast<object>().Select(o =>
		{
			Fmt.ValueMessage v = o as Fmt.ValueMessage;
			if (v == null)
				return Join(((Fmt.ValueMessageError)o).status, ((Fmt.ValueMessageError)o).error_description);
			// out_of_range is only appended when it holds text, e.g. "TX Name=BRABEVEX Out of
			// Range".
			return Join(v.direction, v.name + "=" + v.value, v.out_of_range);
		}))).ToArray();
	}

	static Board OpenBoard()
	{
		// The previous value is kept and restored in finally, so the stub slave list is set only
		// around the board's Open.
		string slaves = Environment.GetEnvironmentVariable("I2CAPI_STUB_SLAVES");
		Environment.SetEnvironmentVariable("I2CAPI_STUB_SLAVES", "0x50,0x51");
		try
		{
			Board board = new Board("127.0.0.1", Board.GetSchedulerIpPort(), "");
			HardwareInfo hi = new HardwareInfo();
			hi.board_type = BoardType.DUMMY;
			hi.serial_number = 1;
			board.Open(hi);
			// Tracing is switched on here so that every later transfer is recorded and Received
			// can collect it.
			board.Tracer.Enabled = true;
			return board;
		}
		finally
		{
			Environment.SetEnvironmentVariable("I2CAPI_STUB_SLAVES", slaves);
		}
	}

	static void I2c(Board board, I2cAddress address, byte[] tx, uint rx = 0)
	{
		MasterMessageList list = new MasterMessageList();
		ArrayListByte data = new ArrayListByte();
		data.ByteArray = tx;
		list.Add(new MasterMessageTx(address, data));
		// With rx 0 only the write goes out; otherwise the read follows the write in the same
		// list, and the raw test below shows the two parts as "S " and "SP", one message with a
		// repeated start.
		if (rx > 0)
			list.Add(new MasterMessageRx(address, rx));
		board.Master.TransferData(list);
	}

	static TracerMessageList Received(Board board)
	{
		TracerMessageList list = new TracerMessageList();
		board.Tracer.ReceiveMessages(list);
		return list;
	}

	[Fact]
	public void TraceOfTheBoardIsDecodedIntoRegistersAndValuesAndFormatted()
	{
		using (Board board = OpenBoard())
		{
			// Auto-increment puts 0B into Control at 0x00 and D6 FF into Temperature at 0x01; the
			// second call sets the pointer back to 0x00 and reads all three bytes.
			I2c(board, A50, new byte[] { 0x00, 0x0B, 0xD6, 0xFF });
			I2c(board, A50, new byte[] { 0x00 }, 3);
			TracerMessageList list = Received(board);
			IrdMap map = Map();
			map.SetAlias(A50, "eeprom");
			Fmt f = Decoder(list, map);

			// Control 0x0B = 1011b gives Enable = bit 0 = 1 and Mode = 0x0B >> 1 = 5;
			// Temperature's little-endian D6 FF is 0xFFD6, which read as signed is -42.
			Assert.Equal(new[] { "TX 0x00 Control 0B OK | TX 0x01 Temperature D6 FF OK",
			                     "RX 0x00 Control 0B OK | RX 0x01 Temperature D6 FF OK" }, Registers(f, 2));
			// Temperature is read only: it is not shown for the write
			Assert.Equal(new[] { "TX Enable=1 | TX Mode=5", "RX Enable=1 | RX Mode=5 | RX Temperature=-42 C" }, Values(f, 2));
			Fmt.ValueMessage temp = (Fmt.ValueMessage)f.GetValueMsg(1)[2];
			Assert.Equal(new[] { "0x50", "7", "eeprom", "OK" }, new[] { temp.i2c_addr, temp.i2c_addr_type, temp.i2c_addr_alias, temp.status });
			// Temperature spans bit 0 of byte 0 through bit 7 of byte 1 of register 0x01.
			Assert.Equal(new ArrayList { "0x01: 0.0-1.7" }, temp.registers);

			ArrayList raw = f.GetRawMsg(1);
			Fmt.RawSubMessage w = (Fmt.RawSubMessage)raw[0], r = (Fmt.RawSubMessage)raw[1];
			// The write part carries only the start and the one pointer byte, while the read part
			// ends with the stop and three bytes.
			Assert.Equal(new[] { "OK", "TX", "S ", "1", "0x50", "eeprom" }, new[] { w.status, w.direction, w.start_stop, w.data_length, w.i2c_addr, w.i2c_addr_alias });
			Assert.Equal(new[] { "RX", "SP", "3" }, new[] { r.direction, r.start_stop, r.data_length });
			// 100 kHz: nine bit times of 10 us a byte
			Assert.Equal("0.000450000", f.GetMsgTime(0));
			list.Dispose();
		}
	}

	[Fact]
	public void WithoutTheIrdLicenceOfTheBoardEveryDeviceIsUnknown()
	{
		using (Board board = OpenBoard())
		{
			I2c(board, A50, new byte[] { 0x00, 0x0B });
			// An SMBus write byte to 0x51 brings the SMB device into the same check.
			new SmbMaster(board).TransferData(new SmbMasterMessageWriteByte(A51, 0x01, 0x5A, true));
			TracerMessageList list = Received(board);
			// The dummy board's hardware info is passed instead of Hw(), and both messages turn
			// into Unknown IC even though the map knows both addresses.
			Fmt f = Decoder(list, Map(), board.HardwareInfoOfOpenBoard);
			Assert.Equal(new[] { "Unknown IC", "Unknown IC" }, Registers(f, 2));
			Assert.Equal(new[] { "Unknown IC", "Unknown IC" }, Values(f, 2));
			list.Dispose();
		}
	}

	[Fact]
	public void I2cRegisterPointerAndItsErrors()
	{
		// The decoder carries the register pointer from one message to the next: messages 5 to 7
		// rely on this, and the power-on message in between leaves the pointer at 0x10.
		TracerMessageList list = Trace(
			"S A0- 00- P",                            // 0 address NACK
			"S A4+ 00+ P",                            // 1 no IRD file for 0x52
			"S A1+ 11+ 22- P",                        // 2 read, the pointer never set
			"S A0+ 00- P",                            // 3 sub-address NACK
			"S A0+ 05+ 01+ P",                        // 4 no register at 0x05
			"S A0+ 10+ P", "PON",                     // 5, 6 the pointer alone
			"S A1+ 41+ 42+ 43+ 44+ 45+ 46+ 47+ 48- P", // 7 read after the power message: from 0x10 on
			"S A0+ 00+ 01+ 02+ P",                    // 8 the word is cut short
			"S A0+ 30+ S A1+ 41+ 42- P");             // 9 0x31 is no register
		Fmt f = Decoder(list, Map());
		// In message 8, Control takes its one byte 01, and auto-increment moves on to the word
		// Temperature at 0x01, which gets only 02; in message 9, Code at 0x30 takes 41, and 42
		// lands on 0x31.
		Assert.Equal(new[] {
			"ERR I2C Adddress: NACK", "Unknown IC", "ERR Register Pointer: Unknown", "ERR Register Pointer: NACK",
			"ERR Register Pointer: Invalid", "", "SMB Power On",
			"RX 0x10 Name low 41 42 43 44 OK | RX 0x14 Name high 45 46 47 48 OK",
			"TX 0x00 Control 01 OK | ERR Register Data: Incomplete",
			"RX 0x30 Code 41 OK | ERR Register Pointer: Invalid" }, Registers(f, 10));
		// The eight bytes 41 to 48 fill name low and name high, and the value joins both into one
		// name.
		Assert.Equal("RX Name=ABCDEFGH", Values(f, 10)[7]);

		// without auto-increment a part covers one register
		f = Decoder(list, Map("inc=\"true\"", "inc=\"false\""));
		// With inc false, the byte 02 after Control no longer moves on to 0x01 and is reported as
		// extra data instead.
		Assert.Equal("TX 0x00 Control 01 OK | ERR Additional Data Available", Registers(f, 9)[8]);
		list.Dispose();
	}

	/// <summary>
	/// Gives a copy of list in which change_pec has altered the last data byte of every frame, the
	/// byte where an SMBus PEC sits.
	/// </summary>
	static TracerMessageList Copy(TracerMessageList list, Action<TracerMessage> change_pec)
	{
		TracerMessageList copy = new TracerMessageList();
		int since_start = 0;
		for (int i = list.FirstElementIndex; i <= list.LastElementIndex; i++)
		{
			// The original list goes on to make a second copy, and the expected strings assume it
			// unchanged.
			TracerMessage m = (TracerMessage)list.get_Item(i).Clone();
			// A repeated start also resets the count: in "S A2+ 01+ P" the byte 01 has since_start
			// 2 and is changed, while a frame of an address alone has 1 and is left as it is.
			since_start = m.type == TracerMessageType.MSG_FRAME_START ? 0 : since_start + 1;
			// the last byte before the stop, if it is not the address
			if (i < list.LastElementIndex && list.get_Item(i + 1).type == TracerMessageType.MSG_FRAME_STOP && since_start > 1)
				change_pec(m);
			copy.Add(m);
		}
		return copy;
	}

	[Fact]
	public void EverySmbusKindWithPecOkWrongAndNacked()
	{
		TracerMessageList list;
		using (Board board = OpenBoard())
		{
			SmbMaster smb = new SmbMaster(board);
			smb.TransferData(new SmbMasterMessageWriteByte(A51, 0x01, 0x5A, true));
			smb.TransferData(new SmbMasterMessageReadByte(A51, 0x01, true));
			smb.TransferData(new SmbMasterMessageWriteWord(A51, 0x02, 0x1234, true));
			smb.TransferData(new SmbMasterMessageReadWord(A51, 0x02, true));
			SmbMasterMessageCmdProcessCall call = new SmbMasterMessageCmdProcessCall();
			call.Address = A51;
			call.Command = 0x03;
			call.DataTx = 0xBEEF;
			call.WithPec = true;
			smb.TransferData(call);
			ArrayListByte hello = new ArrayListByte();
			hello.ByteArray = new byte[] { 0x48, 0x45, 0x4C, 0x4C, 0x4F };
			smb.TransferData(new SmbMasterMessageBlockWrite(A51, 0x10, hello, true));
			smb.TransferData(new SmbMasterMessageBlockRead(A51, 0x10, true));
			SmbMasterMessageSendByte send = new SmbMasterMessageSendByte();
			send.Address = A51;
			send.Data = 0x11;
			send.WithPec = true;
			smb.TransferData(send);
			SmbMasterMessageReceiveByte receive = new SmbMasterMessageReceiveByte();
			receive.Address = A51;
			receive.WithPec = true;
			smb.TransferData(receive);
			// A plain I2C write to the SMB device, which becomes message 9 of the thirteen.
			I2c(board, A51, new byte[] { 0x12, 0x02, 0x4F, 0x4B });	// a block for the write-read to read; no SMBus kind
			SmbMasterMessageBlockWriteRead write_read = new SmbMasterMessageBlockWriteRead();
			write_read.Address = A51;
			write_read.Command = 0x10;
			write_read.DataTx.Add(0x41);
			write_read.WithPec = true;
			smb.TransferData(write_read);
			SmbMasterMessageQuickCommand quick = new SmbMasterMessageQuickCommand();
			quick.Address = A51;
			quick.TxDirection = true;
			// A quick command is sent once as a write and once as a read, both without PEC.
			smb.TransferData(quick);
			quick.TxDirection = false;
			smb.TransferData(quick);
			list = Received(board);
		}

		// One entry for each transfer above, in order; a process call and a block write-read are
		// each one message with a TX and an RX part.
		string[] ok = {
			"TX 0x01 Config 5A OK PEC OK", "RX 0x01 Config 5A OK PEC OK",
			"TX 0x02 Voltage 34 12 OK PEC OK", "RX 0x02 Voltage 34 12 OK PEC OK",
			"TX 0x03 Calc EF BE OK PEC OK | RX 0x03 Calc 00 00 OK PEC OK",
			"TX 0x10 Label 48 45 4C 4C 4F OK PEC OK", "RX 0x10 Label 48 45 4C 4C 4F OK PEC OK",
			"TX 0x00 Status 11 OK PEC OK", "RX 0x00 Status 48 OK PEC OK",
			"ERR Invalid SMBus Transfer",
			"TX 0x10 Label 41 OK PEC OK | RX 0x10 Label 4F 4B OK PEC OK",
			"TX 0x00 Quick OK", "RX 0x00 Quick OK" };
		Fmt f = Decoder(list, Map());
		Assert.Equal(ok, Registers(f, 13));
		// Voltage 34 12 gives 0x1234 = 4660 mV, Calc EF BE gives 0xBEEF = 48879 and Status 48
		// gives 72; the writes of Voltage and Status and both quick commands give no value.
		Assert.Equal(new[] {
			"TX Config=90", "RX Config=90", "", "RX Voltage=4660 mV", "TX Calc=48879 | RX Calc=0",
			"TX Label=HELLO", "RX Label=HELLO", "", "RX Status=72", "ERR Invalid SMBus Transfer", "TX Label=A | RX Label=OK", "", "" }, Values(f, 13));

		// a wrong PEC byte; a right one the device does not acknowledge (a read ends with a NACK anyway)
		TracerMessageList wrong = Copy(list, m => m.data.data ^= 0xFF);
		Assert.Equal(ok.Select(s => s.Replace("PEC OK", "PEC ERR")), Registers(Decoder(wrong, Map()), 13));
		// A read's last byte is NACKed anyway, and in a combined message the NACKed byte belongs
		// to the read part, so only single-part writes show PEC NACK.
		TracerMessageList nacked = Copy(list, m => m.data.confirmation = TracerMessageDataConfirmation.DATA_CONFIRMATION_NACK);
		Assert.Equal(ok.Select(s => s.StartsWith("TX") && !s.Contains("|") ? s.Replace("PEC OK", "PEC NACK") : s),
		             Registers(Decoder(nacked, Map()), 13));

		// without PEC; two bytes are a send byte if the second is the PEC of the first, else a write
		// byte; shapes of no kind: a byte written before a read, a block cut short, three bytes read
		TracerMessageList odd = Trace("S A2+ 02+ S A3+ 34+ 12- P", "S A2+ 01+ P", "S A2+ 01+ 35+ P", "S A2+ 01+ 07+ P",
		                              "S A2+ 01+ 5A+ S A3+ 34- P", "S A2+ 10+ 05+ 41+ P", "S A3+ 01+ 02+ 03- P");
		// 35 counts as the PEC of 01, so message 2 is a send byte with PEC, while 07 in message 3
		// is not its PEC and makes a write byte to Config.
		Assert.Equal(new[] { "RX 0x02 Voltage 34 12 OK", "TX 0x00 Status 01 OK", "TX 0x00 Status 01 OK PEC OK", "TX 0x01 Config 07 OK",
		                     "ERR Invalid SMBus Transfer", "ERR Invalid SMBus Transfer", "ERR Invalid SMBus Transfer" },
		             Registers(Decoder(odd, Map()), 7));
		foreach (TracerMessageList l in new[] { list, wrong, nacked, odd })
			l.Dispose();
	}

	[Fact]
	public void EveryValueTypeWithOffsetBcdAndSign()
	{
		TracerMessageList list = Trace(
			"S A0+ 01+ S A1+ D6+ FF- P",                          // 0 Temperature 0xFFD6
			"S A0+ 01+ S A1+ 34+ 12- P",                          // 1 Temperature 0x1234
			"S A0+ 10+ 42+ 52+ 41+ 42+ 45+ 56+ 45+ 58+ P",        // 2 Name over two registers
			"S A0+ 10+ 48+ 49+ 00+ 00+ 00+ 00+ 00+ 00+ P",        // 3 Name ends at the first zero
			"S A0+ 10+ 41+ 42+ 43+ 44+ P",                        // 4 Name without its second register
			"S A0+ 20+ S A1+ 01+ 02+ 0A+ FF- P",                  // 5 Serial, an array
			"S A0+ 30+ 41+ P");                                   // 6 Code, a character
		Fmt f = Decoder(list, Map());
		// 0x1234 read as signed stays positive, 4660; Name stops at the first zero byte, and
		// without its second register it cannot be built at all.
		Assert.Equal(new[] { "RX Temperature=-42 C", "RX Temperature=4660 C", "TX Name=BRABEVEX", "TX Name=HI",
		                     "ERR Value Incomplete", "RX Serial=01 02 0A FF", "TX Code=A" }, Values(f, 7));
		// The Name value spans bytes 0 to 3 of both 0x10 and 0x14.
		Assert.Equal(new ArrayList { "0x10: 0.0-3.7", "0x14: 0.0-3.7" }, ((Fmt.ValueMessage)f.GetValueMsg(2)[0]).registers);

		// the IRD value's offset is taken off the number, after the sign and before BCD
		Assert.Equal("RX Temperature=-34 C", Values(Decoder(list, Map("signed=\"true\"", "signed=\"true\" offset=\"-8\"")), 1)[0]);
		// The patch drops signed in favour of offset 4 and bcd; the value list is used directly to
		// reach the raw number and the unit.
		IrdTraceValueList bcd = new IrdTraceValueList(new ParsedTracerMessageList(list, 10),
		                                              Map("signed=\"true\"", "offset=\"4\" bcd=\"true\""), Hw(), 10);
		IrdTraceValueData temp = (IrdTraceValueData)bcd.GetItem(1).parsed_values[0];
		// The offset comes off before BCD: 0x1234 - 4 = 0x1230, whose BCD digits read "1230",
		// while value_raw keeps 0x1234.
		Assert.Equal(new object[] { 0x1234u, "1230", "C" }, new object[] { temp.value_raw, temp.value_string, temp.unit });

		// a string longer than its type allows is out of range
		f = Decoder(list, Map("max_length=\"8\"", "max_length=\"6\""));
		// BRABEVEX has eight characters, so a maximum of six flags it, though the text is still
		// shown.
		Assert.Equal("TX Name=BRABEVEX Out of Range", Values(f, 3)[2]);
		list.Dispose();
	}

	[Fact]
	public void FormatterAddressAndRawDataStyles()
	{
		// F2 23 is a 10-bit address: the bits 01 in F2 above 0x23 make 0x123; the third frame's
		// first address is NACKed and then 0x52 is addressed.
		TracerMessageList list = Trace("S A0+ 10+ 41+ 0A+ 5C+ 00+ S A1+ 7E+ 7F+ 20+ 21- P", "S F2+ 23+ 07+ P", "S 08- S A4+ 00+ P");
		IrdMap map = Map();
		map.SetAlias(A50, "eeprom");
		Fmt f = Decoder(list, map);
		Func<int, int, string> raw = (i, j) =>
		{
			Fmt.RawSubMessage m = (Fmt.RawSubMessage)f.GetRawMsg(i)[j];
			return Join(m.i2c_addr, m.i2c_addr_type, m.i2c_addr_alias, "[" + m.data + "]");
		};

		// By default non-printable bytes show as spaces: 10 41 0A 5C 00 gives " A \ ", and 7E 7F
		// 20 21 gives "~  !".
		Assert.Equal(new[] { "0x50 7 eeprom [ A \\ ]", "0x50 7 eeprom [~  !]", "0x123 10 [ ]", "[]", "0x52 7 [ ]" },
		             new[] { raw(0, 0), raw(0, 1), raw(1, 0), raw(2, 0), raw(2, 1) });
		// Both settings apply to later Get calls on the same formatter, and raw reads them again
		// on every call.
		f.RawDataFormat = Fmt.RawDataFormatStyle.RAW_DATA_FORMAT_ESCAPE;
		f.I2cAddressesAs8Bit = true;
		Assert.Equal(new[] { "0xA0 8 eeprom [\\x10A\\x0A\\\\\\x00]", "0xA1 8 eeprom [~\\x7F !]", "0x123 10 [\\x07]" },
		             new[] { raw(0, 0), raw(0, 1), raw(1, 0) });
		// registers carry no R/W bit: the read shows as 0xA0 too
		Fmt.RegisterMessage reg = (Fmt.RegisterMessage)f.GetRegisterMsg(0)[1];
		Assert.Equal("0xA0 8", reg.i2c_addr + " " + reg.i2c_addr_type);
		f.I2cAddressesAsHex = false;
		// In decimal, 0xA0 is 160, 0xA1 is 161, and the 10-bit 0x123 = 291 appears as "0291".
		Assert.Equal(new[] { "160 8 eeprom [\\x10A\\x0A\\\\\\x00]", "161 8 eeprom [~\\x7F !]", "0291 10 [\\x07]" },
		             new[] { raw(0, 0), raw(0, 1), raw(1, 0) });
		list.Dispose();
	}

	[Fact]
	public void TheDecodeCacheKeepsWhatIsLookedUpAndShrinksToItsLimit()
	{
		Cache c = new Cache();
		c.Limit = 2;
		c.Add("a", 1);
		c.Add("b", 2);
		Assert.Equal(1, c.GetItem("a"));	// a lookup at the limit evicts nothing
		Assert.Equal(2, c.GetItem("b"));
		// Raising the limit lets all five entries in.
		c.Limit = 5;
		foreach (string k in new[] { "c", "d", "e" })
			c.Add(k, k);
		// a, b and c were last touched before d and e were added, so cutting back to two keeps
		// only d and e.
		c.Limit = 2;
		Assert.Equal(new[] { "d", "e" }, new[] { "a", "b", "c", "d", "e" }.Where(k => c.GetItem(k) != null).ToArray());
	}
}
