namespace brabevex.I2cApi.DotNet {
using System;

/// <summary>
/// Represents an I2C host-adapter board, reached directly or through the scheduler at a network
/// address. <see cref="Open"/> connects to one board, selected by type and serial number.
/// </summary>
public sealed class Board : IDisposable {
	public Board(string network_address, ushort network_port, string password) {
		throw new NotImplementedException();
	}

	public static ushort GetSchedulerIpPort() {
		throw new NotImplementedException();
	}

	public string SchedulerIpAddress {
		get {
			throw new NotImplementedException();
		}
	}

	public bool IsBoardAvailable(ushort serial_number, BoardType board_type) {
		throw new NotImplementedException();
	}

	public void EnableParallelPort(int port, bool enable) {
		throw new NotImplementedException();
	}

	public void Open(HardwareInfo hardware_info) {
		throw new NotImplementedException();
	}

	public void Close() {
		throw new NotImplementedException();
	}

	public void Dispose() {
		throw new NotImplementedException();
	}

	public bool IsOpen {
		get {
			throw new NotImplementedException();
		}
	}

	public HardwareInfo HardwareInfoOfOpenBoard {
		get {
			throw new NotImplementedException();
		}
	}

	public Master Master {
		get {
			throw new NotImplementedException();
		}
	}

	public Adc Adc {
		get {
			throw new NotImplementedException();
		}
	}

	public Tracer Tracer {
		get {
			throw new NotImplementedException();
		}
	}

	internal brabevex.I2cApi.Cpp.CBoard CppBoard {
		get {
			throw new NotImplementedException();
		}
	}
}

/// <summary>
/// Represents the I2C master of a board.
/// </summary>
public sealed class Master {
	public uint Bitrate {
		set {
			throw new NotImplementedException();
		}
	}

	public uint BitrateHs {
		set {
			throw new NotImplementedException();
		}
	}

	public void TransferData(MasterMessageList msgs) {
		throw new NotImplementedException();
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

	public bool Enabled {
		get {
			throw new NotImplementedException();
		}
		set {
			throw new NotImplementedException();
		}
	}

	public void ReceiveMessages(TracerMessageList msgs) {
		// The board hands over the messages recorded since the last call, oldest first.
		msgs.Add(m_board.CppBoard.TracerReceive());
	}
}
}
