/*
 * Holds the address and bytes of plain I2C master messages through an abstract base, a send
 * message, a receive message and a typed list of them. The base clones the given address and data
 * when built, keeping them apart from the caller's objects. The Data list is handed out as it is,
 * so a master can fill or read it in place. A receive message starts empty and reports as
 * transferred the bytes now present, while a send message's count is set from outside.
 */
using System;
using System.Collections;

namespace brabevex.I2cApi.DotNet
{
	#region Abstract MasterMessageBase
	////////////////////////////////////////////////////////////
	public abstract class MasterMessage : ICloneable
	{
		public I2cAddress Address
		{
			get
			{
				// The getter returns the stored address itself; only the setter makes a copy.
				return m_i2c_address;
			}
			set
			{
				// Copy the destination address so our clients can't modify our internal state
				m_i2c_address = (I2cAddress) value.Clone();
			}
		}

		public ArrayListByte Data
		{
			get
			{
				return m_data;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		protected MasterMessage(I2cAddress i2c_address, ArrayListByte data)
		{
			m_i2c_address = (I2cAddress) i2c_address.Clone();
			m_data = (ArrayListByte) data.Clone();
		}
		/// <summary>
		/// Constructor
		/// </summary>
		protected MasterMessage(I2cAddress i2c_address)
		{
			m_i2c_address = (I2cAddress) i2c_address.Clone();
			m_data = new ArrayListByte();
		}
		/// <summary>
		/// Constructor
		/// </summary>
		protected MasterMessage()
		{
			m_i2c_address = new I2cAddress();
			m_data = new ArrayListByte();
		}

		public abstract object Clone();

		// Private instance members
		private I2cAddress m_i2c_address;
		private ArrayListByte m_data;
	}
	#endregion

	#region  MasterMessageTx
	////////////////////////////////////////////////////////////
	public sealed partial class MasterMessageTx : MasterMessage
	{
		public MasterMessageTx(I2cAddress i2c_address, ArrayListByte data)
			: base(i2c_address, data)
		{
		}

		public override object Clone()
		{
			// Address and Data pass through the base constructor, which clones them, so the copy
			// shares neither with this message.
			MasterMessageTx msg = new MasterMessageTx(Address, Data);
			msg.BytesTransferred = BytesTransferred;
			return msg;
		}

		public uint BytesTransferred
		{
			get
			{
				return m_bytes_transferred;
			}
			set
			{
				m_bytes_transferred = value;
			}
		}
		private uint m_bytes_transferred;
	}
	#endregion

	#region  MasterMessageRx
	////////////////////////////////////////////////////////////
	public sealed partial class MasterMessageRx : MasterMessage
	{
		public MasterMessageRx(I2cAddress i2c_address, uint number_bytes)
			: base(i2c_address)
		{
			m_number_bytes = number_bytes;
		}

		public override object Clone()
		{
			// The constructor used here starts with an empty list, so the bytes already held are
			// copied over one by one.
			MasterMessageRx msg = new MasterMessageRx(Address, NumberOfBytes);
			int i;
			for (i = 0;i < Data.Count;i++)
			{
				msg.Data.Add(Data[i]);
			}

			return msg;
		}

		public uint BytesTransferred
		{
			get
			{
				// Counts the bytes now in Data, whatever NumberOfBytes holds.
				return (uint) Data.Count;
			}
		}

		public uint NumberOfBytes
		{
			get
			{
				return m_number_bytes;
			}
			set
			{
				m_number_bytes = value;
			}
		}
		private uint m_number_bytes;
	}
	#endregion

	#region MasterMessageList
	////////////////////////////////////////////////////////////
	public sealed class MasterMessageList : System.Collections.CollectionBase
	{
		#region Class Methods
		////////////////////////////////////////////////////////////
		public object this[int index] 
		{ 
			get 
			{
				return List[index];
			}
		}

		////////////////////////////////////////////////////////////
		public MasterMessage GetItemAsMasterMessage(int index)
		{
			// Returns null when the entry is not a MasterMessage, whereas the indexer returns it
			// as object.
			return List[index] as MasterMessage;
		}

		////////////////////////////////////////////////////////////
		public int Add(MasterMessage value)
		{
			return List.Add(value);
		}

		////////////////////////////////////////////////////////////
		public void Insert(int index, MasterMessage value)
		{
			List.Insert(index, value);
		}

		////////////////////////////////////////////////////////////
		public int IndexOf(MasterMessage value)
		{
			return List.IndexOf(value);
		}

		////////////////////////////////////////////////////////////
		public bool Contains(MasterMessage value)
		{
			return List.Contains(value);
		}

		////////////////////////////////////////////////////////////
		public void Remove(MasterMessage value)
		{
			List.Remove(value);
		}

		////////////////////////////////////////////////////////////
		public void CopyTo(System.Array array, int index)
		{
			((ICollection)List).CopyTo(array, index);
		}
		#endregion
	}
	#endregion
}
