namespace brabevex.I2cApi.DotNet {
using System;
using System.Collections.Generic;

/// <summary>
/// Represents a list of bytes, as used for the data of master, SMBus and traced messages.
/// </summary>
public sealed class ArrayListByte : ICloneable {
	private List<byte> m_list = new List<byte>();

	public int Count {
		get {
			return m_list.Count;
		}
	}

	public byte this[int index] {
		get {
			return m_list[index];
		}
		set {
			m_list[index] = value;
		}
	}

	public void Add(byte value) {
		m_list.Add(value);
	}

	/// <summary>
	/// The bytes as an array; setting it replaces the contents of the list.
	/// </summary>
	public byte[] ByteArray {
		get {
			return m_list.ToArray();
		}
		set {
			m_list = new List<byte>(value);
		}
	}

	/// <summary>
	/// Copies the list, so the clone shares nothing with this one.
	/// </summary>
	public object Clone() {
		ArrayListByte cp = new ArrayListByte();
		cp.m_list.AddRange(m_list);
		return cp;
	}
}
}
