/*
 * Builds I2C bus traces by hand as lists of timestamped tracer messages. It then checks how
 * TracerMessageList stores, looks up and trims them, how ParsedTracerMessageList groups them into
 * parts and complete messages, how FormattedTraceData renders columns, and how TraceDataFind
 * filters parts. The nested Trace builder advances its own clock, so every expected timestamp and
 * duration follows from the calls made. Each test passes the builder's list to the parser, and
 * from there to the formatter or finder. Each test disposes the list at the end, since disposing
 * removes its temporary file, as the first test checks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using brabevex.I2cApi.DotNet;
using Xunit;
using Type = brabevex.I2cApi.DotNet.TracerMessageType;
using Conf = brabevex.I2cApi.DotNet.TracerMessageDataConfirmation;

public class TraceTests
{
	// Frames as the board records them; ticks of a 50 MHz timebase, 100 kHz: 500 a bit time.
	sealed class Trace
	{
		public readonly TracerMessageList List = new TracerMessageList();
		/// <summary>
		/// Tick clock that stamps the next message; tests set it directly to insert idle gaps or
		/// unusual stamps.
		/// </summary>
		public ulong Time;
		/// <summary>
		/// Ticks per bit time: 500 ticks at 50 MHz is 10 us, one bit at 100 kHz. Rich lowers it to
		/// 15 for its high-speed part.
		/// </summary>
		public ulong Step = 500;

		public Trace Msg(Type type, byte data = 0, Conf conf = Conf.DATA_CONFIRMATION_NONE)
		{
			TracerMessage m = new TracerMessage();
			m.type = type;
			m.data.data = data;
			m.data.confirmation = conf;
			m.timestamp = Time;
			// A data frame covers eight data bits plus the acknowledge bit, so it moves the clock
			// 9 bit times, while every other frame moves it one. With Step 500, Write(0x50, 0x10,
			// 0xAA) stamps 0, 500, 5000, 9500 and 14000 and leaves Time at 14500.
			Time += type == Type.MSG_FRAME_DATA ? Step * 9 : Step;
			List.Add(m);
			return this;
		}
		public Trace S() { return Msg(Type.MSG_FRAME_START); }
		public Trace P() { return Msg(Type.MSG_FRAME_STOP); }
		public Trace B(byte b, bool ack = true)
		{
			return Msg(Type.MSG_FRAME_DATA, b, ack ? Conf.DATA_CONFIRMATION_ACK : Conf.DATA_CONFIRMATION_NACK);
		}
		public Trace Write(byte addr, params byte[] data)
		{
			// The address byte puts the 7-bit address above the read/write bit, so 0x50 becomes
			// 0xA0 for a write.
			S().B((byte)(addr << 1));
			foreach (byte b in data) B(b);
			return P();
		}
		public Trace Read(byte addr, params byte[] data)
		{
			// Setting the low bit marks a read: 0x50 gives 0xA1.
			S().B((byte)(addr << 1 | 1));
			// Every byte but the last is acknowledged, since a master ends a read by refusing the
			// final byte; a single byte gets a lone NACK.
			for (int i = 0; i < data.Length; i++) B(data[i], i + 1 < data.Length);
			return P();
		}
	}

	/// <summary>
	/// Only the timebase is set; the formatter and finder turn tick differences into seconds with
	/// it, matching the builder's 50 MHz ticks.
	/// </summary>
	static HardwareInfo Hw()
	{
		HardwareInfo hw = new HardwareInfo();
		hw.timestamp_timebase = 50000000;
		return hw;
	}

	/// <summary>
	/// Copies the start references into an array so xUnit can compare them as a whole.
	/// </summary>
	static int[] Refs(TracerMessageList.StartReferencesList r)
	{
		return Enumerable.Range(0, r.Count).Select(i => r[i]).ToArray();
	}

	// parts: 0 write, 1 address NACK, 2 data NACK, 3+4 combined write/read, 5+6 10-bit combined,
	// 7 10-bit header NACK, 8 protocol error, 9 SMB power off, 10 SMB power on, 11+12 HS
	static Trace Rich()
	{
		Trace t = new Trace();
		t.Write(0x50, 0x10, 0xAA);
		// 0xA4 is address 0x52 with the write bit; its refusal leaves the part without data.
		t.S().B(0xA4, false).P();
		t.S().B(0xA0).B(0x01).B(0x02, false).P();
		// A write of 0xA0 and a read of 0xA1 at the same address, joined by a repeated start with
		// no stop between.
		t.S().B(0xA0).B(0x00).S().B(0xA1).B(0x55).B(0x66, false).P();
		t.Time += 50000;	// 1 ms idle before part 5
		// 0xF2 and 0xF3 are 10-bit headers carrying the high bits 01 of address 0x123, and 0x23 is
		// the low byte.
		t.S().B(0xF2).B(0x23).B(0x07).S().B(0xF3).B(0x99).B(0x98, false).P();
		// 0xF6 carries the high bits 11, so its refusal yields address 0x300.
		t.S().B(0xF6, false).P();
		t.Msg(Type.MSG_I2C_PROTOCOL_ERROR).Msg(Type.MSG_SMB_POWER_OFF).Msg(Type.MSG_SMB_POWER_ON);
		// 0x08 has the form of a high-speed master code; it is refused and followed by a start
		// without a stop, so parts 11 and 12 form one complete message.
		t.S().B(0x08, false);
		t.Step = 15;		// high speed
		// At 15 ticks a bit this part runs from S to P in 15 + 135 + 135 = 285 ticks.
		t.S().B(0xA0).B(0x42).P();
		return t;
	}

	[Fact]
	public void CaptureStoresMessagesWithStartReferencesInTempFiles()
	{
		// Snapshot of the temp folder, so the list's own file can be told apart afterwards.
		string[] before = Directory.GetFiles(Path.GetTempPath());
		Trace t = new Trace();
		// 5 messages for the write, 5 for the read and 2 for a part left open: 12 in all, with
		// starts at 0, 5 and 10.
		t.Write(0x50, 0x10, 0xAA).Read(0x50, 0x20, 0x21).S().B(0xA0);
		TracerMessageList l = t.List;

		Assert.Equal(12, l.Count);
		Assert.Equal(0, l.FirstElementIndex);
		Assert.Equal(11, l.LastElementIndex);
		TracerMessage m = l.get_Item(3);
		Assert.Equal(Type.MSG_FRAME_DATA, m.type);
		Assert.Equal(0xAA, m.data.data);
		Assert.Equal(Conf.DATA_CONFIRMATION_ACK, m.data.confirmation);
		Assert.Equal(9500UL, m.timestamp);
		// Message 8 is 0x21, the last byte read, refused by the master.
		Assert.Equal(Conf.DATA_CONFIRMATION_NACK, l.get_Item(8).data.confirmation);
		Assert.Equal(new[] { 0, 5, 10 }, Refs(l.StartReferences));
		Assert.Equal(new[] { 0, 5, 10 }, Refs(l.CombinedStartReferences));
		Assert.Equal(0, l.UsedSpace);
		Assert.Equal(Path.GetTempPath(), l.TempPath);

		// reading flushed the block's temp file: 12 native messages
		int size = 12 * Marshal.SizeOf(typeof(brabevex.I2cApi.Cpp.STracerMessage));
		string[] mine = Directory.GetFiles(Path.GetTempPath()).Except(before)
			.Where(f => new FileInfo(f).Length == size).ToArray();
		// Exactly one new file of that size may appear, and disposing the list must delete it.
		Assert.Single(mine);
		l.Dispose();
		Assert.False(File.Exists(mine[0]));
	}

	[Fact]
	public void ParsingSplitsPartsAndCompleteMessages()
	{
		Trace t = new Trace();
		t.Write(0x50, 0x10, 0xAA).Read(0x50, 0x20, 0x21);
		ParsedTracerMessageList p = new ParsedTracerMessageList(t.List, 10);

		Assert.Equal(2, p.Count);
		ParsedTraceData w = (ParsedTraceData)p[0];
		Assert.Equal(new I2cAddress(0x50, false), w.i2c_address);
		Assert.Equal(ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK, w.i2c_address_status);
		Assert.Equal(ParsedTraceData.DataDirection.DIRECTION_TX, w.data_direction);
		Assert.True(w.start_cond && w.stop_cond);
		Assert.Equal(new byte[] { 0x10, 0xAA }, w.data.ByteArray);
		Assert.Equal(0, w.nack_pos.Count);
		Assert.Equal(ParsedTraceData.BusSpeed.FULL_SPEED, w.speed);
		Assert.Equal(0UL, w.start_timestamp);
		// The stop stamp is the P frame's own time, 14000, not the 14500 the clock reaches after
		// it.
		Assert.Equal(14000UL, w.stop_timestamp);
		ParsedTraceData r = (ParsedTraceData)p[1];
		Assert.Equal(ParsedTraceData.DataDirection.DIRECTION_RX, r.data_direction);
		Assert.Equal(new byte[] { 0x20, 0x21 }, r.data.ByteArray);
		Assert.Equal(14500UL, r.start_timestamp);

		// Part 1 spans 14500 to 28500, so 20000 finds it with either flag. At 14200, in the gap
		// after part 0's stop, true throws and false yields the part that follows.
		Assert.Equal(1, p.GetIndexByTimestamp(20000, true));
		Assert.Equal(1, p.GetIndexByTimestamp(14200, false));
		Assert.Throws<ExceptionItemNotFound>(() => p.GetIndexByTimestamp(14200, true));
		Assert.Equal(1, p.GetCombinedIndexByTimestamp(20000, true));
		// There is no repeated start, so each part is its own complete message.
		Assert.Equal(2, p.CompleteMessageCount);
		Assert.Same(r, p.GetCompleteMessage(1)[0]);
		t.List.Dispose();
	}

	[Fact]
	public void FormattingGivesTheColumns()
	{
		Trace t = new Trace();
		t.Write(0x50, 0x10, 0xAA).Read(0x50, 0x20, 0x21);
		FormattedTraceData f = new FormattedTraceData(new ParsedTracerMessageList(t.List, 10), Hw());

		// The flags give address status, direction, start/stop and speed in fixed-width columns.
		Assert.Equal("OK   TX SP LS", f.GetFlags(0));
		Assert.Equal("0", f.GetMessageNo(0));
		Assert.Equal("0x50", f.GetI2cAddress(0));
		Assert.Equal("2", f.GetLength(0));
		Assert.Equal("0.000000000", f.GetAbsTime(0, 0));
		// The first part has no predecessor, so its idle time is empty.
		Assert.Equal("", f.GetIdleTime(0));
		// (14000 - 0) ticks / 50 MHz = 280 us.
		Assert.Equal("0.000280000", f.GetMsgTime(0));
		Assert.Equal("10 AA", f.GetData(0));
		Assert.Equal("OK   RX SP LS", f.GetFlags(1));
		// 14500 ticks is 290 us; the idle time is 14500 - 14000 = 500 ticks = 10 us.
		Assert.Equal("0.000290000", f.GetAbsTime(1, 0));
		Assert.Equal("0.000010000", f.GetIdleTime(1));
		Assert.Equal("20 21", f.GetData(1));
		t.List.Dispose();
	}

	[Fact]
	public void SearchFindsMessagesByCriteria()
	{
		Trace t = new Trace();
		t.Write(0x50, 0x10, 0xAA).Write(0x51, 0x10).Write(0x50, 0x11);
		TraceDataFind find = new TraceDataFind(new ParsedTracerMessageList(t.List, 10), Hw());

		find.I2cAddresses.Add(new I2cAddress(0x50, false));
		// The flag says whether the starting index itself may match: true returns part 0, false
		// moves on to part 2, and nothing further gives int.MaxValue.
		Assert.Equal(0, find.SearchNext(0, true));
		Assert.Equal(2, find.SearchNext(0, false));
		Assert.Equal(int.MaxValue, find.SearchNext(2, false));
		// SearchPrev walks backwards from part 2, excluding it, past the 0x51 write to part 0.
		Assert.Equal(0, find.SearchPrev(2, false));
		t.List.Dispose();
	}

	[Fact]
	public void ParserReadsAddressesNacksCombinedErrorAndHsParts()
	{
		Trace t = Rich();
		ParsedTracerMessageList p = new ParsedTracerMessageList(t.List, 4);
		Assert.Equal(13, p.Count);
		// 13 parts but 10 complete messages, because parts 3+4, 5+6 and 11+12 are joined by
		// repeated starts.
		Assert.Equal(10, p.CompleteMessageCount);

		ParsedTraceData a = (ParsedTraceData)p[1];
		Assert.Equal(new I2cAddress(0x52, false), a.i2c_address);
		Assert.Equal(ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK, a.i2c_address_status);
		Assert.Equal(0, a.data.Count);

		ParsedTraceData n = (ParsedTraceData)p[2];
		Assert.Equal(ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK, n.i2c_address_status);
		// nack_pos holds data indices: the refused 0x02 is index 1, which leaves one acknowledged
		// byte.
		Assert.Equal(new byte[] { 1 }, n.nack_pos.ByteArray);
		Assert.Equal(1, n.NumberOfAckDataBytes);

		// combined write/read: the write ends at the repeated start; the read's closing NACK is
		// no refusal
		ParsedTraceData cw = (ParsedTraceData)p[3], cr = (ParsedTraceData)p[4];
		Assert.True(cw.start_cond && !cw.stop_cond && cr.start_cond && cr.stop_cond);
		Assert.Equal(new byte[] { 0x00 }, cw.data.ByteArray);
		Assert.Equal(ParsedTraceData.DataDirection.DIRECTION_RX, cr.data_direction);
		Assert.Equal(new byte[] { 0x55, 0x66 }, cr.data.ByteArray);
		Assert.Equal(0, cr.nack_pos.Count);
		// Part 4 belongs to the complete message starting at part 3. Offset 1 gives the next one
		// at 5, and -1 before the first gives int.MinValue.
		Assert.Equal(3, p.GetCompleteMessageIndex(4));
		Assert.Equal(5, p.GetCompleteMessageIndex(4, 1));
		Assert.Equal(int.MinValue, p.GetCompleteMessageIndex(0, -1));
		Assert.Equal(2, p.GetCompleteMessage(3).Count);

		// 10 bit: TX carries the full address, RX after the repeated start takes it over
		ParsedTraceData tw = (ParsedTraceData)p[5], tr = (ParsedTraceData)p[6];
		Assert.Equal(new I2cAddress(0x123, true), tw.i2c_address);
		Assert.Equal(ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK, tw.i2c_address_status);
		Assert.Equal(new byte[] { 0x07 }, tw.data.ByteArray);
		Assert.Equal(new I2cAddress(0x123, true), tr.i2c_address);
		Assert.Equal(ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK, tr.i2c_address_status);
		Assert.Equal(ParsedTraceData.DataDirection.DIRECTION_RX, tr.data_direction);
		Assert.Equal(new byte[] { 0x99, 0x98 }, tr.data.ByteArray);
		ParsedTraceData th = (ParsedTraceData)p[7];
		// A refused header shows only the two high bits, here 11, hence 0x300.
		Assert.Equal(new I2cAddress(0x300, true), th.i2c_address);
		Assert.Equal(ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK_10BIT, th.i2c_address_status);

		Assert.Equal(ParsedTraceDataError.ErrorType.I2C_PROTOCOL_ERROR, ((ParsedTraceDataError)p[8]).error_type);
		Assert.Equal(ParsedTraceDataError.ErrorType.SMB_POWER_OFF, ((ParsedTraceDataError)p[9]).error_type);
		Assert.Equal(ParsedTraceDataError.ErrorType.SMB_POWER_ON, ((ParsedTraceDataError)p[10]).error_type);
		// Error entries are single frames, so their start and stop stamps coincide.
		Assert.Equal(p[8].start_timestamp, p[8].stop_timestamp);

		ParsedTraceData mc = (ParsedTraceData)p[11], hs = (ParsedTraceData)p[12];
		// The refused 0x08 gives no address; this part and the next one are both flagged high
		// speed.
		Assert.Equal(ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE, mc.i2c_address_status);
		Assert.Equal(0, mc.data.Count);
		Assert.Equal(ParsedTraceData.BusSpeed.HIGH_SPEED, mc.speed);
		Assert.Equal(ParsedTraceData.BusSpeed.HIGH_SPEED, hs.speed);
		Assert.Equal(new I2cAddress(0x50, false), hs.i2c_address);
		Assert.Equal(new byte[] { 0x42 }, hs.data.ByteArray);
		t.List.Dispose();
	}

	[Fact]
	public void TenBitHeadersThatEndEarlyKeepWhatTheyShow()
	{
		// acknowledged: the second address byte is still to come
		Trace t = new Trace();
		t.S().B(0xF2);
		ParsedTraceData a = (ParsedTraceData)new ParsedTracerMessageList(t.List, 4)[0];
		Assert.Equal(ParsedTraceData.DataDirection.DIRECTION_TX, a.data_direction);
		Assert.Equal(ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE, a.i2c_address_status);
		t.List.Dispose();

		// not acknowledged: the high bits of the address are known
		t = new Trace();
		t.S().B(0xF2, false);
		ParsedTraceData n = (ParsedTraceData)new ParsedTracerMessageList(t.List, 4)[0];
		Assert.Equal(new I2cAddress(0x100, true), n.i2c_address);
		Assert.Equal(ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK_10BIT, n.i2c_address_status);
		t.List.Dispose();

		// refused after a repeated start: the earlier part's header is not this one's
		t = new Trace();
		t.S().B(0xF2).B(0x23).S().B(0xF2, false).P();
		ParsedTraceData r = (ParsedTraceData)new ParsedTracerMessageList(t.List, 4)[1];
		// 0x100 comes from the refused header's high bits 01, not from part 0's 0x123.
		Assert.Equal(new I2cAddress(0x100, true), r.i2c_address);
		Assert.Equal(ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK_10BIT, r.i2c_address_status);
		t.List.Dispose();
	}

	[Fact]
	public void FormatterColumnsOfNackTenBitErrorAndHsParts()
	{
		Trace t = Rich();
		FormattedTraceData f = new FormattedTraceData(new ParsedTracerMessageList(t.List, 4), Hw());

		// ADDR marks a refused address, NACK a refused data byte.
		Assert.Equal("ADDR TX SP LS", f.GetFlags(1));
		Assert.Equal("0x52", f.GetI2cAddress(1));
		Assert.Equal("NACK TX SP LS", f.GetFlags(2));
		// Part 3 ends at the repeated start, so its stop column is blank.
		Assert.Equal("OK   TX S  LS", f.GetFlags(3));
		Assert.Equal("OK   RX SP LS", f.GetFlags(4));
		Assert.Equal("0x123", f.GetI2cAddress(6));
		Assert.Equal("99 98", f.GetData(6));
		// Part 4's stop is stamped 58000 and part 5 starts at 58500 + 50000 = 108500: 50500 ticks.
		Assert.Equal("0.001010000", f.GetIdleTime(5));
		// Error parts fill the flags width with their kind and leave address, length and data
		// empty.
		Assert.Equal("I2C PROTOCOL ", f.GetFlags(8));
		Assert.Equal("SMB POWER OFF", f.GetFlags(9));
		Assert.Equal("", f.GetI2cAddress(8));
		Assert.Equal("", f.GetLength(8));
		Assert.Equal("", f.GetData(8));
		// The status column stays blank when the address is not available.
		Assert.Equal("     TX S  HS", f.GetFlags(11));
		Assert.Equal("", f.GetI2cAddress(11));
		Assert.Equal("OK   TX SP HS", f.GetFlags(12));
		// 285 ticks at 50 MHz, from the 15-tick steps in Rich.
		Assert.Equal("0.000005700", f.GetMsgTime(12));
		t.List.Dispose();
	}

	[Fact]
	public void ListLookupRemoveAndSizeLimit()
	{
		Trace t = new Trace();
		t.Write(0x50, 1, 2, 3).Write(0x51, 4);
		TracerMessageList l = t.List;
		// Index 3 is stamped 9500 and index 4 is stamped 14000, so 11000 resolves to 3.
		Assert.Equal(3, l[11000UL]);	// between stamps: the message before
		Assert.Equal(0, l[0UL]);
		Trace u = new Trace();
		u.S();
		u.Time = ulong.MaxValue;	// a message without time is stepped over
		u.B(1);
		u.Time = 20;
		u.P();
		// The stamps are 0, ulong.MaxValue and 20, so searching 30 lands on the stop at index 2.
		Assert.Equal(2, u.List[30UL]);
		u.List.Dispose();

		// Remove drops a count of messages from the front; indices stay absolute, so the first one
		// left is 2.
		l.Remove(2);
		Assert.Equal(2, l.FirstElementIndex);
		// The cut part gains a start reference at its new first message, 2, beside the second
		// write's 6.
		Assert.Equal(new[] { 2, 6 }, Refs(l.StartReferences));
		Assert.Equal(new[] { 2, 6 }, Refs(l.CombinedStartReferences));
		ParsedTraceData cut = (ParsedTraceData)new ParsedTracerMessageList(l, 4)[0];
		Assert.False(cut.start_cond);
		// Without its start and address byte, the cut part's direction is unknown and its data
		// begins at 0x01.
		Assert.Equal(ParsedTraceData.DataDirection.DIRECTION_UNKNOWN, cut.data_direction);
		Assert.Equal(new byte[] { 1, 2, 3 }, cut.data.ByteArray);
		// Five more go, 2 through 6, which leaves 7 to 9; removing four, or reading 6, is then out
		// of range.
		l.Remove(5);
		Assert.Equal(new[] { 7 }, Refs(l.StartReferences));
		Assert.Throws<ExceptionTracerMessageListOutOfRange>(() => l.Remove(4));
		Assert.Throws<ExceptionTracerMessageListOutOfRange>(() => l.get_Item(6));
		// Clear empties the list, but numbering carries on, so the next write starts at index 10.
		l.Clear();
		Assert.Equal(0, l.Count);
		Assert.Equal(-1, l.FirstElementIndex);
		Assert.Equal(0, l.StartReferences.Count);

		t.Write(0x50, 5);
		Assert.Equal(new[] { 10 }, Refs(l.CombinedStartReferences));
		// With a limit of six, adding five messages to the four already held drops the oldest
		// three, leaving indices 13 to 18. The stop at 13 gets a start reference as the head of a
		// cut part.
		l.SizeLimitInMessages = 6;
		t.Write(0x50, 6, 7);
		Assert.Equal(6, l.Count);
		Assert.Equal(13, l.FirstElementIndex);
		Assert.Equal(new[] { 13, 14 }, Refs(l.StartReferences));
		// Index 16 is the new write's first data byte, after its start at 14 and its address at
		// 15.
		Assert.Equal(6, l.get_Item(16).data.data);
		l.Dispose();
	}

	[Fact]
	public void MoreMessagesThanTheMemoryCacheAreReadBackFromDisk()
	{
		TracerMessageList l = new TracerMessageList();
		const int n = 45000;	// three temp-file blocks, 45 sub-blocks against 10 in memory
		for (int i = 0; i < n; i++)
		{
			TracerMessage m = new TracerMessage();
			m.type = Type.MSG_FRAME_DATA;
			m.data.data = (byte)i;
			// With stamps of index * 10, the lookups below can be checked directly.
			m.timestamp = (ulong)i * 10;
			l.Add(m);
		}
		for (int i = 0; i < n; i += 7)
			Assert.Equal((ulong)i * 10, l.get_Item(i).timestamp);
		Assert.Equal(5, l.get_Item(5).data.data);
		// 449995 lies past the last stamp, 449990, and so gives the last index.
		Assert.Equal(44999, l[449995UL]);
		Assert.Equal(12345, l[123450UL]);

		// Removing 20500 messages cuts into the second block; the data byte is i mod 256 because
		// of the byte cast.
		l.Remove(20500);
		Assert.Equal(20500 % 256, l.get_Item(20500).data.data);
		Assert.Equal(44999 % 256, l.get_Item(44999).data.data);
		l.Dispose();
	}

	[Fact]
	public void SearchCriteriaSingleAndCombined()
	{
		Trace t = Rich();
		ParsedTracerMessageList p = new ParsedTracerMessageList(t.List, 4);
		System.Func<TraceDataFind> make = () => new TraceDataFind(p, Hw());
		TraceDataFind f = make();
		Assert.Equal(0, f.SearchNext(0, true));	// no criterion matches all

		f.I2cAddresses.Add(new I2cAddress(0x123, true));
		// Only parts 5 and 6 carry 0x123; part 7's 0x300 doesn't match.
		Assert.Equal(5, f.SearchNext(0, true));
		Assert.Equal(6, f.SearchNext(5, false));
		Assert.Equal(int.MaxValue, f.SearchNext(6, false));

		f = make();
		f.I2cAddressesStatus = TraceDataFind.I2cAddressStatus.I2C_ADDRESS_NACK;
		// The NACK status filter finds the refused 7-bit address at 1 and the refused 10-bit
		// header at 7, but not the data refusal at 2.
		Assert.Equal(1, f.SearchNext(0, true));
		Assert.Equal(7, f.SearchNext(1, false));

		f = make();
		f.DataLengthTxMin = 2;
		// Part 2 also holds two written bytes but is passed over, since its second byte was
		// refused.
		Assert.Equal(0, f.SearchNext(0, true));
		Assert.Equal(4, f.SearchNext(0, false));	// RX lengths are not bounded
		f.DataLengthRxMax = 1;
		// With RX capped at 1, the two-byte reads at 4 and 6 drop out and nothing else matches.
		Assert.Equal(int.MaxValue, f.SearchNext(0, false));

		f = make();
		f.TxData.Add(0x10);
		f.TxDontCare.Add(0xE0);	// bit 4 is don't care: 0x01 matches too
		Assert.Equal(0, f.SearchNext(0, true));
		Assert.Equal(2, f.SearchNext(0, false));
		f = make();
		f.RxData.Add(0x99);
		f.RxDontCare.Add(0xFF);
		Assert.Equal(6, f.SearchNext(0, true));

		f = make();
		f.DataNack = true;
		// Only part 2's refused data byte counts; address refusals and the read's closing NACK do
		// not.
		Assert.Equal(2, f.SearchNext(0, true));
		Assert.Equal(int.MaxValue, f.SearchNext(2, false));

		f = make();
		f.IdleTimeMin = 500000;	// ns; the first message has no idle time and passes
		Assert.Equal(0, f.SearchNext(0, true));
		// Part 5 follows the 1.01 ms gap; every other gap is 10 us.
		Assert.Equal(5, f.SearchNext(1, true));
		f = make();
		f.MsgTimeMax = 100000;
		// Part 1 runs from 14500 to 19500 ticks, exactly 100 us, so it passes the 100000 ns
		// maximum; part 0's 280 us does not.
		Assert.Equal(1, f.SearchNext(0, true));
		f = make();
		f.AverageBitrateMin = 1000000;
		// Only the 15-tick part 12 exceeds 1 Mbit/s.
		Assert.Equal(12, f.SearchNext(0, true));

		f = make();
		f.I2cProtocolError = true;
		Assert.Equal(8, f.SearchNext(0, true));
		Assert.Equal(8, f.SearchPrev(12, true));
		f = make();
		f.SmbPower = true;
		Assert.Equal(9, f.SearchNext(0, true));
		Assert.Equal(10, f.SearchNext(9, false));

		// combined TX + RX: a write without stop followed by a read
		f = make();
		f.TxData.Add(0x07);
		f.TxDontCare.Add(0xFF);
		f.RxData.Add(0x99);
		f.RxDontCare.Add(0xFF);
		// TX and RX data spread over a write and its repeated-start read match as one, reported at
		// the write part 5, and part 6 is not found again after it.
		Assert.Equal(5, f.SearchNext(0, true));
		Assert.Equal(5, f.SearchPrev(12, true));
		Assert.Equal(int.MaxValue, f.SearchNext(5, false));
		f.TxData[0] = 0x00;
		f.RxData[0] = 0x55;
		Assert.Equal(3, f.SearchNext(0, true));
		f.I2cAddresses.Add(new I2cAddress(0x51, false));
		// All criteria must hold together, and no part is at 0x51, so SearchPrev gives
		// int.MinValue.
		Assert.Equal(int.MinValue, f.SearchPrev(12, true));
		t.List.Dispose();
	}
}
