namespace brabevex.I2cApi.DotNet {
using System;
using System.Runtime.InteropServices;
using System.Collections;

/// <summary>
/// Represents a range of I2C address.
/// </summary>
public sealed class I2cAddressRange : ICloneable {
	private I2cAddress m_first;
	private I2cAddress m_last;

	/// <summary>
	/// C# specific constructor.
	/// </summary>
	public I2cAddressRange(I2cAddress first, I2cAddress last) {
		// Enforces first <= last using the mixed-width ordering, where 7-bit sorts before 10-bit.
		// Both ends are cloned, so later ++ or -- on the caller's objects cannot change the range.
		if (first > last == true)
			throw new ExceptionI2cAddressRange(first, last);
		m_first = (I2cAddress)first.Clone();
		m_last = (I2cAddress)last.Clone();
	}

	/// <summary>
	/// Constructor that initializes an empty address range.
	/// </summary>
	public I2cAddressRange() {
		// Both ends default to 7-bit 0x50, so the range holds one address rather than none.
		m_first = new I2cAddress();
		m_last = new I2cAddress();
	}

	/// <summary>
	/// Clones a I2C address range object.
	/// </summary>
	public object Clone() {
		return new I2cAddressRange(m_first, m_last);
	}

	/// <summary>
	/// Sets or returns the first I2C address in the address range.
	/// </summary>
	public I2cAddress First {
		set {
			// Each setter checks against the other end, so widening a range may require setting
			// Last before First.
			if (value > m_last == true)
				throw new ExceptionI2cAddressRange(value, m_last);
			m_first = (I2cAddress)value.Clone();
		}
		get {
			return m_first;
		}
	}

	/// <summary>
	/// Sets or returns the last I2C address in the address range.
	/// </summary>
	public I2cAddress Last {
		set {
			if (m_first > value == true)
				throw new ExceptionI2cAddressRange(m_first, value);
			m_last = (I2cAddress)value.Clone();
		}
		get {
			return m_last;
		}
	}

	/// <summary>
	/// Returns the concatenated string of the possible use of I2C address range.
	/// </summary>
	public override String ToString() {
		return First + " .. " + Last;
	}

	/// <summary>
	/// Check if a I2C address is within certain address range.
	/// </summary>
	/// <param name="addr">The I2C address to check.</param>
	/// <returns>Returns <see langword="true"/> if I2C address is in range; otherwise,
	/// return <see langword="false"/>.
	/// </returns>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsInRange(I2cAddress addr) {
		if (addr < m_first == true)
			return false;
		if (addr > m_last == true)
			return false;
		return true;
	}

	/// <summary>
	/// Determines whether the specified object is overlapping with this object.
	/// </summary>
	/// <param name="range">The specified I2C address.</param>
	/// <returns>Returns <see langword="true"/> if I2C address is overlapping;
	/// otherwise, return <see langword="false"/>.
	/// </returns>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsOverlapping(I2cAddressRange range) {
		// Ranges overlap unless one lies entirely above the other; touching ends count as
		// overlapping.
		if (range.First > m_last == true)
			return false;
		if (range.Last < m_first == true)
			return false;

		return true;
	}

	/// <summary>
	/// Put all I2C addresses into an array.
	/// </summary>
	public ArrayList I2cAdddressesAsArray {
		get {
			I2cAddress i2c_addr;
			ArrayList ret_array = new ArrayList();

			// Works on a clone so First is not changed by the ++ below.
			i2c_addr = First.Clone() as I2cAddress;
			ret_array.Add(i2c_addr.Clone());

			// Yields First, then each successor up to Last, skipping the reserved 7-bit blocks.
			// 0x02..0x09 gives 0x02, 0x03, 0x08, 0x09.
			if (i2c_addr < Last) {
				do {
					i2c_addr++;
					ret_array.Add(i2c_addr.Clone());
				} while (i2c_addr < Last);
			}

			return ret_array;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool Equals(Object obj) {
		I2cAddressRange range = obj as I2cAddressRange;
		return this == range;
	}

	/// <summary>
	/// Compare two I2C address range.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool operator ==(I2cAddressRange range1, I2cAddressRange range2) {
		if ((object)range1 == null) {
			if ((object)range2 == null)
				return true;
		} else {
			if ((object)range2 != null)
				return ((range1.First.Equals(range2.First)) && (range1.Last.Equals(range2.Last)));
		}
		return false;
	}

	/// <summary>
	/// Compare two I2C address range.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool operator !=(I2cAddressRange range1, I2cAddressRange range2) {
		if ((object)range1 == null) {
			if ((object)range2 == null)
				return false;
		} else {
			if ((object)range2 != null)
				return ((!range1.First.Equals(range2.First)) || (!range1.Last.Equals(range2.Last)));
		}
		return true;
	}
}
}
