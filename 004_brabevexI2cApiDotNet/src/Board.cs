namespace brabevex.I2cApi.DotNet {
using System;

/// <summary>
/// Represents an I2C host-adapter board, reached directly or through the scheduler at a network
/// address. <see cref="Open"/> connects to one board, selected by type and serial number.
/// </summary>
public sealed class Board : IDisposable {
	private brabevex.I2cApi.Cpp.CBoard m_board;
	private Master m_master;
	private Adc m_adc;
	private Tracer m_tracer;

	/// <summary>
	/// The board is reached through the scheduler at that address and port, with that password.
	/// </summary>
	public Board(string network_address, ushort network_port, string password) {
		m_board = new brabevex.I2cApi.Cpp.CBoard(network_address, network_port, password);
		m_master = new Master(this);
		m_adc = new Adc(this);
		m_tracer = new Tracer(this);
	}

	/// <summary>
	/// The port a scheduler listens on unless told otherwise.
	/// </summary>
	public static ushort GetSchedulerIpPort() {
		return brabevex.I2cApi.Cpp.CBoard.GetSchedulerIpPort();
	}

	public string SchedulerIpAddress {
		get {
			return m_board.SchedulerIpAddress;
		}
	}

	/// <summary>
	/// Asks the scheduler whether it has a board of that serial number and type; the board need
	/// not be open.
	/// </summary>
	public bool IsBoardAvailable(ushort serial_number, BoardType board_type) {
		return m_board.IsBoardAvailable(serial_number, (brabevex.I2cApi.Cpp.EBoardType)board_type);
	}

	public void EnableParallelPort(int port, bool enable) {
		m_board.EnableParallelPort(port, enable);
	}

	/// <summary>
	/// Opens the board of the type and serial number given (serial number 0: the first board of
	/// that type). Throws <see cref="ExceptionBoardNotFound"/> if there is none.
	/// </summary>
	public void Open(HardwareInfo hardware_info) {
		if (!m_board.Open((brabevex.I2cApi.Cpp.EBoardType)hardware_info.board_type, hardware_info.serial_number))
			throw new ExceptionBoardNotFound(hardware_info.board_type, hardware_info.serial_number);
	}

	public void Close() {
		m_board.Close();
	}

	/// <summary>
	/// Closes the board and frees what the driver holds for it, the A/D converter included.
	/// </summary>
	public void Dispose() {
		m_board.Dispose();
	}

	public bool IsOpen {
		get {
			return m_board.IsOpen;
		}
	}

	/// <summary>
	/// A new HardwareInfo each time, filled in from what the open board reports and the
	/// scheduler it was opened through.
	/// </summary>
	public HardwareInfo HardwareInfoOfOpenBoard {
		get {
			brabevex.I2cApi.Cpp.SHardwareInfo info = m_board.HardwareInfo;
			HardwareInfo hardware_info = new HardwareInfo();
			hardware_info.board_type = (BoardType)info.board_type;
			hardware_info.serial_number = info.serial_number;
			hardware_info.ip_address = m_board.SchedulerIpAddress;
			hardware_info.ip_port = m_board.SchedulerIpPort;
			hardware_info.timestamp_timebase = info.timestamp_timebase;
			hardware_info.tracer_frame = info.tracer_frame;
			hardware_info.adc_max_pretrigger = info.adc_max_pretrigger;
			hardware_info.software_licenses.labview = info.license_labview;
			hardware_info.software_licenses.ird = info.license_ird;
			return hardware_info;
		}
	}

	public Master Master {
		get {
			return m_master;
		}
	}

	public Adc Adc {
		get {
			return m_adc;
		}
	}

	public Tracer Tracer {
		get {
			return m_tracer;
		}
	}

	internal brabevex.I2cApi.Cpp.CBoard CppBoard {
		get {
			return m_board;
		}
	}
}

/// <summary>
/// Represents the I2C master of a board.
/// </summary>
public sealed class Master {
	private Board m_board;

	internal Master(Board board) {
		m_board = board;
	}

	/// <summary>
	/// One of the board's bitrates in Hz, 0 for its default; any other value throws
	/// <see cref="ExceptionMasterInvalidBitrate"/>.
	/// </summary>
	public uint Bitrate {
		set {
			if (!m_board.CppBoard.SetBitrate(value))
				throw new ExceptionMasterInvalidBitrate();
		}
	}

	public uint BitrateHs {
		set {
			if (!m_board.CppBoard.SetBitrateHs(value))
				throw new ExceptionMasterInvalidBitrate();
		}
	}

	/// <summary>
	/// The bitrates in Hz the board accepts for <see cref="Bitrate"/> (0 for its default), or
	/// with high_speed those for <see cref="BitrateHs"/>.
	/// </summary>
	public uint[] GetBitrates(bool high_speed) {
		return (uint[])(high_speed ? brabevex.I2cApi.Cpp.CBoard.BitratesHs : brabevex.I2cApi.Cpp.CBoard.Bitrates).Clone();
	}

	/// <summary>
	/// Puts the messages on the bus in order, each from START to STOP. A MasterMessageTx
	/// followed by a MasterMessageRx to the same address is one combined message, the read
	/// after a repeated start. A MasterMessageRx receives the bytes read into its Data; the
	/// BytesTransferred of a MasterMessageTx counts the bytes the slave acknowledged. An address
	/// not acknowledged ends its message: nothing is read, nothing counted.
	/// </summary>
	public void TransferData(MasterMessageList msgs) {
		for (int i = 0; i < msgs.Count; i++) {
			MasterMessageTx tx = msgs[i] as MasterMessageTx;
			MasterMessageRx rx = msgs[i] as MasterMessageRx;
			if (tx != null && i + 1 < msgs.Count) {
				rx = msgs[i + 1] as MasterMessageRx;
				if (rx != null && rx.Address == tx.Address)
					i++;
				else
					rx = null;
			}
			I2cAddress address = tx != null ? tx.Address : rx.Address;
			uint tx_acked;
			byte[] rx_data;
			m_board.CppBoard.MasterTransfer(address.Address, address.IsTenBitAddress,
				tx != null ? tx.Data.ByteArray : null, rx != null ? (int)rx.NumberOfBytes : -1,
				out tx_acked, out rx_data);
			if (tx != null)
				tx.BytesTransferred = tx_acked;
			if (rx != null)
				rx.Data.ByteArray = rx_data;
		}
	}
}

/// <summary>
/// Represents the tracer of a board, which records the messages on the bus.
/// </summary>
public sealed class Tracer {
	private Board m_board;

	internal Tracer(Board board) {
		m_board = board;
	}

	/// <summary>
	/// While true, the board records every transfer on the bus; switching it on starts the
	/// recording anew.
	/// </summary>
	public bool Enabled {
		get {
			return m_board.CppBoard.TracerEnabled;
		}
		set {
			m_board.CppBoard.TracerEnabled = value;
		}
	}

	public void ReceiveMessages(TracerMessageList msgs) {
		// The board hands over the messages recorded since the last call, oldest first.
		msgs.Add(m_board.CppBoard.TracerReceive());
	}
}
}
