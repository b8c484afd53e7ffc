/*
 * Holds a native CTraciiCpu pointer that SlaveRam reads back through CppTraciiCpu for native
 * calls.
 */
namespace brabevex.I2cApi.DotNet {
using brabevex.I2cApi.Cpp;

sealed class TraciiCpu {
	public unsafe TraciiCpu(void *tracii_cpu) {
		m_tracii_cpu = (CTraciiCpu *)tracii_cpu;
	}

	internal unsafe void *CppTraciiCpu {
		get {
			return m_tracii_cpu;
		}
	}

	private unsafe CTraciiCpu *m_tracii_cpu;
}
}
