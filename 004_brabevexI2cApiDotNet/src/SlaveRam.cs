namespace brabevex.I2cApi.DotNet {
using brabevex.I2cApi.Cpp;

/// <summary>
/// Represents a simple memory interface between a master and a slave I2C device.
/// </summary>
public sealed class SlaveRam {
	/// <summary>
	/// Creates a RAM slave device instance and associates it to the given board.
	/// </summary>
	/// 
	/// <param name="board">An instance of the Board class to which this object is associated.
	///	</param>
	public unsafe SlaveRam(Board board) : base() {
		// Allocates 12 bytes of native memory for the C++ object, then builds the object in place.
		CSlaveRam *memory = (CSlaveRam *)Module.@new(12u);
		bool constructed = false;
		CSlaveRam *slave_ram;
		try {
			if (memory != null) {
				slave_ram = Module.CSlaveRam_Construct(memory, (CTraciiCpu *)board.TraciiCpu.CppTraciiCpu);
				constructed = true;
			} else {
				slave_ram = null;
				constructed = true;
			}
		} finally {
			// If construction throws, the raw memory is released; once constructed it is never
			// freed here.
			if (!constructed)
				Module.delete(memory);
		}
		m_slave_ram = slave_ram;
	}

	private unsafe CSlaveRam *m_slave_ram;
}
}
