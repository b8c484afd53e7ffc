namespace brabevex.I2cApi.DotNet {
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

/// <summary>
/// Represents an I2C address, which can be both 7-bit and of 10-bit wide.
/// </summary>
/// <example>
/// 	<code>I2cAddress addr = new I2cAddress(0x12, false);  // C# syntax.</code>
/// 	<code><xsl:text>I2cAddress addr = new I2cAddress(H"12", false);  'Visual Basic syntax.</xsl:text></code>
/// </example>
[Serializable]
public sealed partial class I2cAddress : SerializationBinder, ICloneable, ISerializable {
	private ushort m_address;
	private bool m_ten_bit_address;

	/// <summary>
	/// This class is needed for some classes which are serializable.
	/// </summary>
	public I2cAddress(SerializationInfo info, StreamingContext context) {
		// Goes through SetAddress so that deserialized values follow the same rules as constructed
		// ones.
		SetAddress(info.GetUInt16("address"), info.GetBoolean("ten_bit_address"));
	}

	/// <param name="address">Address part of the I2C address.</param>
	/// <param name="ten_bit_address">A boolean flag that indicates if the address
	/// is 10-bit.</param>
	public I2cAddress(ushort address, [MarshalAs(UnmanagedType.U1)] bool ten_bit_address) {
		SetAddress(address, ten_bit_address);
	}

	/// <summary>
	/// Default constructor that sets the current address to the 7-bit address 0x50.
	/// </summary>
	public I2cAddress() {
		SetAddress(0x50, false);
	}

	/// <summary>
	/// Sets address and width; a 7-bit address runs up to 0x7F, a 10-bit one up to 0x3FF.
	/// </summary>
	internal void SetAddress(ushort address, bool ten_bit_address) {
		if (address > (ten_bit_address ? 0x3FF : 0x7F))
			throw new ArgumentOutOfRangeException("address");
		m_address = address;
		m_ten_bit_address = ten_bit_address;
	}

	/// <summary>
	/// Clone the I2C address instance.
	/// </summary>
	public Object Clone() {
		return new I2cAddress(m_address, m_ten_bit_address);
	}

	/// <summary>
	/// For internal use.
	/// </summary>
	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AssemblyName = "i2capi_dotnet";
		info.AddValue("address", m_address);
		info.AddValue("ten_bit_address", m_ten_bit_address);
	}

	/// <summary>
	/// For internal use.
	/// </summary>
	public override Type BindToType(String assembly_name, String type_name) {
		// The I2cAddress type name resolves to I2cAddress, whatever assembly the stream names;
		// other types bind as usual (null).
		return type_name == GetType().FullName ? GetType() : null;
	}

	/// <summary>
	/// Compares this I2C address to a specified I2C address
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public override bool Equals(Object obj) {
		I2cAddress obj_i2c_address = obj as I2cAddress;
		// Casts to object so the null test does not recurse into the overloaded == operator.
		if ((object)obj_i2c_address == null)
			return false;

		return this == obj_i2c_address;
	}

	/// <summary>
	/// The hash code for an I2C address object.
	/// </summary>
	public override int GetHashCode() {
		// The hash is the raw address, plus 128 for a 10-bit address. 7-bit addresses fill 0..127,
		// so 10-bit address 0 hashes to 128. Values can still collide, for example 7-bit is never
		// above 0x7F but 10-bit 5 and 133 differ only by width.
		if (!m_ten_bit_address) {
			return m_address;
		} else {
			return m_address+128;
		}
	}

	/// <summary>
	/// Returns the address from the I2C address.
	/// </summary>
	/// <remarks>
	/// <para>For a 10-bit address, the return value includes both high and low-bit
	/// address respectively.</para>
	/// </remarks>
	public ushort Address {
		get {
			return m_address;
		}
	}

	/// <summary>
	/// Identifies if the address is a 10-bit address or 7-bit address.
	/// </summary>
	public bool IsTenBitAddress {
		[return: MarshalAs(UnmanagedType.U1)]
		get {
			return m_ten_bit_address;
		}
	}

	/// <summary>
	/// To determine whether a 7-bit SMBus address is being ised.
	/// </summary>
	public void VerifySMBAddress() {
		if (IsTenBitAddress == true)
			throw new ExceptionSmbI2cAddress();
	}

	/// <summary>
	/// Returns the I2C address based on the class from which this method are called.
	/// </summary>
	public override String ToString() {
		// Two hex digits for 7-bit and three for 10-bit, for example 0x50 (7 bit) and 0x050 (10
		// bit).
		if (!m_ten_bit_address)
			return "0x" + m_address.ToString("X2") + " (7 bit)";
		else
			return "0x" + m_address.ToString("X3") + " (10 bit)";
	}

	/// <summary>
	/// Compares two I2C addresses. Returns <see langword="true"/> if the value of <paramref
	/// name="addr1"/> is greater than the value of <paramref name="addr2"/>.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool operator >(I2cAddress addr1, I2cAddress addr2) {
		// Ordering rule shared by all four comparisons: every 7-bit address sorts below every
		// 10-bit address, and only same-width addresses are compared by value.
		if ((!addr1.m_ten_bit_address) && (addr2.m_ten_bit_address == true))
			return false;

		if ((addr1.m_ten_bit_address == true) && (!addr2.m_ten_bit_address))
			return true;

		return ((ushort)(uint)addr1.m_address > (ushort)(uint)addr2.m_address);
	}

	/// <summary>
	/// Compares two I2C addresses. Returns <see langword="true"/> if the value of <paramref
	/// name="addr1"/> is greater than or equals to the value of <paramref name="addr2"/>.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool operator >=(I2cAddress addr1, I2cAddress addr2) {
		if ((!addr1.m_ten_bit_address) && (addr2.m_ten_bit_address == true))
			return false;

		if ((addr1.m_ten_bit_address == true) && (!addr2.m_ten_bit_address))
			return true;

		if (((ushort)(uint)addr1.m_address < (ushort)(uint)addr2.m_address) == true)
			return false;
		return true;
	}

	/// <summary>
	/// Compares two I2C addresses. Returns <see langword="true"/> if the value of <paramref
	/// name="addr1"/> is less than the value of <paramref name="addr2"/>.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool operator <(I2cAddress addr1, I2cAddress addr2) {
		if ((!addr1.m_ten_bit_address) && (addr2.m_ten_bit_address == true))
			return true;

		if ((addr1.m_ten_bit_address == true) && (!addr2.m_ten_bit_address))
			return false;

		return ((ushort)(uint)addr1.m_address < (ushort)(uint)addr2.m_address);
	}

	/// <summary>
	/// Compares two I2C addresses. Returns <see langword="true"/> if the value of <paramref
	/// name="addr1"/> is less than or equals to the value of <paramref name="addr2"/>.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool operator <=(I2cAddress addr1, I2cAddress addr2) {
		if ((!addr1.m_ten_bit_address) && (addr2.m_ten_bit_address == true))
			return true;

		if ((addr1.m_ten_bit_address == true) && (!addr2.m_ten_bit_address))
			return false;
 
		if (((ushort)(uint)addr1.m_address > (ushort)(uint)addr2.m_address) == true)
			return false;
 		return true;
	}

	/// <summary>
	/// Compares two I2C addresses. Returns <see langword="true"/> if the value of <paramref
	/// name="addr1"/> equals to the value of <paramref name="addr2"/>.
	/// </summary>
	/// <param name="addr1">The first I2C address.</param>
	/// <param name="addr2">The associate I2C address</param>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool operator ==(I2cAddress addr1, I2cAddress addr2) {
		// Two nulls are equal and a single null is unequal; otherwise both value and width must
		// match.
		if ((object)addr1 == null) {
			if ((object)addr2 == null)
				return true;
		} else {
			if ((object)addr2 != null)
				return (addr1.m_address == addr2.m_address)
					&& (addr1.m_ten_bit_address == addr2.m_ten_bit_address);
		}
		return false;
	}

	/// <summary>
	/// Comparies two I2C addresses. Returns <see langword="true"/> if the value of <paramref
	/// name="addr1"/> is not equals to the value of <paramref name="addr2"/>.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool operator !=(I2cAddress addr1, I2cAddress addr2) {
		if ((object)addr1 == null) {
			if ((object)addr2 == null)
				return false;
		} else {
			if ((object)addr2 != null) {
				return (addr1.m_address != addr2.m_address)
					|| (addr1.m_ten_bit_address != addr2.m_ten_bit_address);
			}
		}
		return true;
	}

	/// <summary>
	/// Increment the I2C address to a numerically higher I2C address. The given instance
	/// is modified and returned.
	/// </summary>
	/// <remarks>
	/// <para>If incrementing the I2C address causes the address to reach a reserved address,
	/// the returned address will be the next available address above the reserved addresses.
	/// </para>
	/// <para>The 7-bit address 0x7F is followed by the 10-bit address 0x000. If the 10-bit
	/// address reaches 0x3FF, the address will be rolled over to the 7-bit address 0x00.</para>
	/// </remarks>
	/// <param name="addr">Modified I2C address.</param>
	/// <returns>Returns the incremented I2C address.</returns>
	public static I2cAddress operator ++(I2cAddress addr) {
		if (!addr.m_ten_bit_address) {
			// Steps over the reserved 7-bit blocks, going 0x03 to 0x08 and 0x77 to 0x7C. 0x7F
			// continues at 10-bit 0x000.
			if (addr.m_address == 0x7F) {
				addr.m_address = 0x000;
				addr.m_ten_bit_address = true;
			} else if (addr.m_address == 0x03) {
				addr.m_address = 0x08;
			} else if (addr.m_address == 0x77) {
				addr.m_address = 0x7c;
			} else {
				addr.m_address += 0x01;
			}
		} else {
			// The 10-bit maximum 0x3FF wraps to 7-bit 0x00, so repeated increments cycle through
			// every usable address.
			if (addr.m_address == 0x3FF) {
				addr.m_address = 0x0000;
				addr.m_ten_bit_address = false;
			} else {
				addr.m_address += 0x01;
			}
		}
		return addr;
	}

	/// <summary>
	/// Decrement the I2C address to a numerically lower I2C address. The given instance
	/// is modified and returned.
	/// </summary>
	/// <remarks>
	/// <para>If decrementing the I2C address causes the address to reach a reserved address,
	/// the returned address will be the next available address below the reserved addresses.
	/// </para>
	/// <para>The 10-bit address 0x000 is preceded by the 7-bit address 0x7F. If the 7-bit
	/// address reaches 0x00, the address will be rolled over to the 10-bit address 0x3FF.</para>
	/// </remarks>
	/// <param name="addr">Modified I2C address.</param>
	/// <returns>Returns the decremented I2C address.</returns>
	public static I2cAddress operator--(I2cAddress addr) {
		if (!addr.m_ten_bit_address) {
			// The exact inverse of ++: 0x08 to 0x03, 0x7C to 0x77, 7-bit 0x00 to 10-bit 0x3FF, and
			// 10-bit 0x000 to 7-bit 0x7F.
			if (addr.m_address == 0x000) {
				addr.m_address = 0x3FF;
				addr.m_ten_bit_address = true;
			} else if (addr.m_address == 0x08) {
				addr.m_address = 0x03;
			} else if (addr.m_address == 0x7c) {
				addr.m_address = 0x77;
			} else {
				addr.m_address -= 0x01;
			}
		} else {
			if (addr.m_address == 0x000) {
				addr.m_address = 0x7F;
				addr.m_ten_bit_address = false;
			} else {
				addr.m_address -= 0x01;
			}
		}

		return addr;
	}
}
}
