namespace brabevex.I2cApi.DotNet {
using System;

/// <summary>
/// Describes a board: which one to open (type, serial number, scheduler), and, as read back
/// from an open board through <see cref="Board.HardwareInfoOfOpenBoard"/>, its timebase, ADC and
/// tracer options and software licences.
/// </summary>
public sealed class HardwareInfo {
	/// <summary>
	/// Software licences stored in the board.
	/// </summary>
	public sealed class SoftwareLicenses {
		public bool labview;
		public bool ird;
	}

	public BoardType board_type;
	public ushort serial_number;
	public string ip_address = "";
	public ushort ip_port;
	public string dns_name = "";
	/// <summary>
	/// Timestamp ticks per second.
	/// </summary>
	public uint timestamp_timebase;
	public bool tracer_frame;
	/// <summary>
	/// uint.MaxValue when the board has no pretrigger setting.
	/// </summary>
	public uint adc_max_pretrigger;
	public SoftwareLicenses software_licenses = new SoftwareLicenses();
}

/// <summary>
/// Receives the samples of the SCL and SDA lines read from the A/D converter, one byte a sample.
/// </summary>
public sealed class AdcData {
	public ArrayListByte data_scl = new ArrayListByte();
	public ArrayListByte data_sda = new ArrayListByte();
}
}
