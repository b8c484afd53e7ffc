/*
 * Tests the Labview interface, whose calls are served by a worker thread through a private backend
 * that holds the board. OpenBehindCheck puts a board the test opened itself into the backend's
 * m_board by reflection, which skips Open and its licence check. The tests then drive Master, Adc,
 * Tracer and TraceData against the dummy board's slaves at 0x50 and 0x51. Each test closes the
 * Labview in finally, and after Close its calls throw LabviewException.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using brabevex.I2cApi.DotNet;
using brabevex.I2cApiLabview;
using Xunit;
using Type = brabevex.I2cApi.DotNet.TracerMessageType;
using Conf = brabevex.I2cApi.DotNet.TracerMessageDataConfirmation;

// Every Labview made here is closed, which ends its worker thread.
public class LabviewTests
{
	static object Field(object o, string name)
	{
		// Reads a private instance field by name, which lets the tests reach the backend and its
		// tracer list.
		return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	// Starts behind the licence check: the worker's backend is handed a board the test opened.
	static Labview OpenBehindCheck(out Board board)
	{
		board = new Board("127.0.0.1", Board.GetSchedulerIpPort(), "");
		HardwareInfo hi = new HardwareInfo();
		hi.board_type = brabevex.I2cApi.DotNet.BoardType.DUMMY;
		hi.serial_number = 1;
		board.Open(hi);
		Labview lv = new Labview();
		object backend = Field(lv, "m_labview");
		// Once the board is set here, the Labview counts as open and serves calls without its own
		// Open having run.
		backend.GetType().GetField("m_board", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(backend, board);
		return lv;
	}

	static byte[] Slice(byte[] a, int start, int count)
	{
		byte[] r = new byte[count];
		Array.Copy(a, start, r, 0, count);
		return r;
	}

	static string[] Row(string[,] rows, int i)
	{
		// Copies row i of the two-dimensional trace table into a plain array, one string per
		// column.
		string[] r = new string[rows.GetLength(1)];
		for (int c = 0; c < r.Length; c++)
			r[c] = rows[i, c];
		return r;
	}

	[Fact]
	public void OpenRefusesABoardWithoutLabviewLicence()
	{
		Labview lv = new Labview();
		try {
			// The dummy board has no Labview licence, so Open refuses it.
			LabviewException e = Assert.Throws<LabviewException>(() => lv.Open(brabevex.I2cApiLabview.BoardType.DUMMY, 1, "127.0.0.1", Board.GetSchedulerIpPort(), "", LptPort.OFF));
			Assert.Equal("This I2C board does not have a Labview license.", e.Message);
			Assert.False(lv.IsOpen);
			// left unclosed, its worker would not keep the process alive
			Assert.True(((System.Threading.Thread)Field(lv, "m_thread")).IsBackground);
			// going on after the refusal reaches no board
			Assert.Equal("The board is not open.", Assert.Throws<LabviewException>(() => lv.Master(0x50, false, true, new byte[] { 0x00, 0xAB }, false, 0, 0, 0)).Message);
			Assert.Throws<LabviewException>(() => lv.Tracer(true));
			Assert.Throws<LabviewException>(() => lv.Adc(400000, 0, false, false, false, false, false, false, false));
			// an error of the library comes back as a LabviewException too
			e = Assert.Throws<LabviewException>(() => lv.Open(brabevex.I2cApiLabview.BoardType.TRACII_XL, 1, "127.0.0.1", Board.GetSchedulerIpPort(), "", LptPort.LPT1));
			Assert.Contains("TRACII_XL", e.Message);
		} finally {
			lv.Close();
		}
		// After Close even IsOpen throws instead of returning false.
		Assert.Equal("The Labview interface has been closed.", Assert.Throws<LabviewException>(() => lv.IsOpen).Message);
	}

	[Fact]
	public void MasterWritesReadsAndListsTheBitratesWhenOneIsRefused()
	{
		Board board;
		Labview lv = OpenBehindCheck(out board);
		try {
			Assert.True(lv.IsOpen);
			// A write alone returns an empty array.
			Assert.Empty(lv.Master(0x50, false, true, new byte[] { 0x10, 0xCA, 0xFE }, false, 0, 0, 0));
			// write then read: one message with a repeated start
			Assert.Equal(new byte[] { 0xCA, 0xFE }, lv.Master(0x50, false, true, new byte[] { 0x10 }, true, 2, 400000, 3400000));
			Assert.Equal(new byte[] { 0x00 }, lv.Master(0x50, false, false, null, true, 1, 1000000, 0));

			string text = "Invalid bitrate. The board accepts the bitrates 0, 100000, 400000, 1000000 Hz (0 for its default) and the high speed bitrates 3400000 Hz.";
			// 200000 is refused as the normal bitrate; 1000000 is refused in the high speed
			// argument, though it is accepted as the normal rate above.
			Assert.Equal(text, Assert.Throws<LabviewException>(() => lv.Master(0x50, false, true, new byte[] { 0x10, 0x11 }, false, 0, 200000, 0)).Message);
			Assert.Equal(text, Assert.Throws<LabviewException>(() => lv.Master(0x50, false, true, new byte[] { 0x10, 0x11 }, false, 0, 0, 1000000)).Message);
			// the refused transfers never went out
			Assert.Equal(new byte[] { 0xCA }, lv.Master(0x50, false, true, new byte[] { 0x10 }, true, 1, 0, 0));
		} finally {
			lv.Close();
		}
		// Closing the Labview also closes the board that was handed in.
		Assert.False(board.IsOpen);
		Assert.Equal("The Labview interface has been closed.", Assert.Throws<LabviewException>(() => lv.Master(0x50, false, false, null, true, 1, 0, 0)).Message);
		Assert.Throws<LabviewException>(() => lv.Close());
	}

	[Fact]
	public async Task TwoCallersAtOnceAreServedInTurn()
	{
		Board board;
		Labview lv = OpenBehindCheck(out board);
		try {
			// each caller writes and reads back its own byte of the slave's RAM
			Action<byte> caller = pointer => {
				for (int i = 0; i < 200; i++) {
					lv.Master(0x50, false, true, new byte[] { pointer, (byte)i }, false, 0, 0, 0);
					Assert.Equal(new byte[] { (byte)i }, lv.Master(0x50, false, true, new byte[] { pointer }, true, 1, 0, 0));
				}
			};
			// If the calls were not served in turn, a caller could read a value the other had just
			// written.
			Task both = Task.WhenAll(Task.Run(() => caller(0x10)), Task.Run(() => caller(0x20)));
			// The 30 second delay makes a deadlock fail the test instead of hanging it.
			Assert.Same(both, await Task.WhenAny(both, Task.Delay(30000)));
			// Awaiting again passes on any assertion that failed inside the callers.
			await both;
		} finally {
			lv.Close();
		}
	}

	[Fact]
	public void AdcSamplesTheLastTransfer()
	{
		Board board;
		Labview lv = OpenBehindCheck(out board);
		try {
			lv.Master(0x50, false, true, new byte[] { 0x00, 0x5A }, false, 0, 0, 0);
			// four samples a bit: START (SDA falls while SCL is high), then the MSB of 0xA0
			lv.Adc(400000, 0, false, false, false, false, false, false, false);
			Assert.Equal(lv.AdcScl.Length, lv.AdcSda.Length);
			Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00, 0xFF, 0xFF }, Slice(lv.AdcScl, 0, 8));
			Assert.Equal(new byte[] { 0xFF, 0xFF, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0xFF }, Slice(lv.AdcSda, 0, 8));

			// STOP as trigger, 8 samples before it: SDA rises while SCL is high
			lv.Adc(400000, 8, false, true, false, false, false, false, false);
			// At sample 7, SCL is already high while SDA is low; at sample 8, SDA rises with SCL
			// still high, which is the stop condition.
			Assert.Equal(new byte[] { 0x00, 0xFF, 0xFF, 0xFF }, Slice(lv.AdcScl, 6, 4));
			Assert.Equal(new byte[] { 0x00, 0x00, 0xFF, 0xFF }, Slice(lv.AdcSda, 6, 4));
		} finally {
			lv.Close();
		}
	}

	static void Add(TracerMessageList l, Type type, byte data = 0, Conf conf = Conf.DATA_CONFIRMATION_NONE)
	{
		TracerMessage m = new TracerMessage();
		m.type = type;
		m.data.data = data;
		m.data.confirmation = conf;
		// a byte takes 90 us at 100 kHz, 4500 ticks of the 50 MHz timebase
		m.timestamp = l.get_Item(l.LastElementIndex).timestamp + (type == Type.MSG_FRAME_DATA ? 4500UL : 0);
		l.Add(m);
	}

	[Fact]
	public void TraceDataGivesEightColumnsAndHoldsBackAnOpenLastMessage()
	{
		Board board;
		Labview lv = OpenBehindCheck(out board);
		try {
			// Nothing has been traced before Tracer(true).
			Assert.Empty(lv.TraceData);
			lv.Tracer(true);
			lv.Master(0x50, false, true, new byte[] { 0x10, 0xCA }, false, 0, 0, 0);
			lv.Master(0x51, false, true, new byte[] { 0x00 }, false, 0, 0, 0);
			lv.Master(0x50, false, true, new byte[] { 0x10 }, true, 1, 0, 0);
			string[,] rows = lv.TraceData;
			Assert.Equal(8, rows.GetLength(1));
			Assert.Equal(4, rows.GetLength(0));
			// Three bytes, A0, 10 and CA, at 90 us each give the 0.000270000 of the seventh
			// column.
			Assert.Equal(new[] { "OK   TX SP LS", "0", "0x50", "2", "0.000000000", "", "0.000270000", "10 CA" }, Row(rows, 0));
			// The NACKed address to 0x51 shows as ADDR, with one byte of 90 us and no data.
			Assert.Equal(new[] { "ADDR TX SP LS", "1", "0x51", "0", "0.000270000", "0.000000000", "0.000090000", "" }, Row(rows, 1));
			Assert.Equal(new[] { "OK   TX S  LS", "2", "0x50", "1", "0.000360000", "0.000000000", "0.000180000", "10" }, Row(rows, 2));
			// The write and read with a repeated start appear as two rows, S and SP; the read
			// begins at 0.000360000 + 0.000180000 = 0.000540000.
			Assert.Equal(new[] { "OK   RX SP LS", "3", "0x50", "1", "0.000540000", "0.000000000", "0.000180000", "CA" }, Row(rows, 3));
			// Reading TraceData takes the rows out, so a second read right after is empty.
			Assert.Empty(lv.TraceData);

			// a message the board has begun but not ended is held back until its STOP arrives
			TracerMessageList l = (TracerMessageList)Field(Field(lv, "m_labview"), "m_tracer_msgs");
			Add(l, Type.MSG_FRAME_START);
			Add(l, Type.MSG_FRAME_DATA, 0xA0, Conf.DATA_CONFIRMATION_ACK);
			Add(l, Type.MSG_FRAME_DATA, 0x07, Conf.DATA_CONFIRMATION_ACK);
			Assert.Empty(lv.TraceData);
			Add(l, Type.MSG_FRAME_STOP);
			rows = lv.TraceData;
			Assert.Equal(1, rows.GetLength(0));
			// The row numbers carry on from the earlier rows, so this message is 4; A0 is a write
			// to 0x50 with the one data byte 07.
			Assert.Equal(new[] { "OK   TX SP LS", "4", "0x50", "1", "0.000720000", "0.000000000", "0.000180000", "07" }, Row(rows, 0));

			lv.Tracer(false);
			// After the tracer is switched off, no rows come back.
			Assert.Empty(lv.TraceData);
		} finally {
			lv.Close();
		}
	}
}
