using System.Runtime.InteropServices;

namespace brabevex.I2cApi.DotNet
{
	// @class SmbMasterMessageCmd
	public class SmbMasterMessageCmd : SmbMasterMessage
	{
		public byte Command
		{
			get { return m_cmd; }
			set { m_cmd = value; }
		}

		public bool WithPec
		{
			// Marshalled as a one-byte value so native code that takes a one-byte bool reads the
			// flag correctly.
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_with_pec; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { m_with_pec = value; }
		}
	}

	// @class SmbMasterMessageCmdByte
	public class SmbMasterMessageCmdByte : SmbMasterMessageCmd
	{
		public byte Data
		{
			get { return m_data; }
			set { m_data = value; }
		}
	}

	// @class SmbMasterMessageWriteByte
	public sealed class SmbMasterMessageWriteByte : SmbMasterMessageCmdByte
	{
		public override object Clone()
		{
			SmbMasterMessageWriteByte r = new SmbMasterMessageWriteByte();

			r.Address  = Address;
			r.Command  = Command;
			r.Data     = Data;
			r.WithPec  = WithPec;

			return r;
		}
	}

	// @class SmbMasterMessageReadByte
	public sealed class SmbMasterMessageReadByte : SmbMasterMessageCmdByte
	{
		public override object Clone()
		{
			SmbMasterMessageReadByte r = new SmbMasterMessageReadByte();

			r.Address = Address;
			r.Command = Command;
			r.Data    = Data;
			r.WithPec = WithPec;

			return r;
		}
	}

	// @class SmbMasterMessageCmdWord
	public class SmbMasterMessageCmdWord : SmbMasterMessageCmd
	{
		public ushort Data
		{
			get { return m_data; }
			set { m_data = value; }
		}
	}

	// @class SmbMasterMessageWriteWord
	public sealed class SmbMasterMessageWriteWord : SmbMasterMessageCmdWord
	{
		public override object Clone()
		{
			SmbMasterMessageWriteWord r = new SmbMasterMessageWriteWord();

			r.Address  = Address;
			r.Command  = Command;
			r.Data     = Data;
			r.WithPec  = WithPec;

			return r;
		}
	}

	// @class SmbMasterMessageReadWord
	public sealed class SmbMasterMessageReadWord : SmbMasterMessageCmdWord
	{
		public override object Clone()
		{
			SmbMasterMessageReadWord r = new SmbMasterMessageReadWord();

			r.Address = Address;
			r.Command = Command;
			r.Data    = Data;
			r.WithPec = WithPec;

			return r;
		}
	}

	// @class SmbMasterMessageCmdProcessCall
	public sealed class SmbMasterMessageCmdProcessCall : SmbMasterMessageCmd
	{
		public override object Clone()
		{
			SmbMasterMessageCmdProcessCall r = new SmbMasterMessageCmdProcessCall();

			r.Address = Address;
			r.Command = Command;
			r.DataTx  = DataTx;
			r.DataRx  = DataRx;
			r.WithPec = WithPec;

			return r;
		}

		/// <summary>
		/// Word sent to the device in the process call.
		/// </summary>
		public ushort DataTx
		{
			get { return m_data_tx; }
			set { m_data_tx = value; }
		}

		/// <summary>
		/// Word the device returns; Clone copies it too, so a clone keeps a completed result.
		/// </summary>
		public ushort DataRx
		{
			get { return m_data_rx; }
			set { m_data_rx = value; }
		}
	}

	// @class SmbMasterMessageCmdBlock
	public class SmbMasterMessageCmdBlock : SmbMasterMessageCmd
	{
		public ArrayListByte Data
		{
			get { return m_data; }
		}
	}

	// @class SmbMasterMessageBlockWrite
	public sealed class SmbMasterMessageBlockWrite : SmbMasterMessageCmdBlock
	{
		public override object Clone()
		{
			// The constructor gets the live Data list; whether it is copied depends on that
			// constructor, so Data may be shared with the source.
			return new SmbMasterMessageBlockWrite(Address, Command, Data, WithPec);
		}
	}

	// @class SmbMasterMessageBlockRead
	public sealed class SmbMasterMessageBlockRead : SmbMasterMessageCmdBlock
	{
		public override object Clone()
		{
			SmbMasterMessageBlockRead r = new SmbMasterMessageBlockRead();

			r.Address = Address;
			r.Command = Command;

			// Data has only a getter, so the clone's list cannot be replaced and is filled byte by
			// byte; each byte is copied, not the list reference.
			for (int i = 0; i < Data.Count; i++)
			{
				r.Data.Add(Data[i]);
			}

			r.WithPec = WithPec;

			return r;
		}
	}

	// @class SmbMasterMessageBlockWriteRead
	public sealed class SmbMasterMessageBlockWriteRead : SmbMasterMessageCmd
	{
		public override object Clone()
		{
			SmbMasterMessageBlockWriteRead r = new SmbMasterMessageBlockWriteRead();

			r.Address = Address;
			r.Command = Command;

			// DataTx and DataRx are read-only lists, so each is copied element by element into the
			// new message's own lists.
			for (int i = 0; i < DataTx.Count; i++)
			{
				r.DataTx.Add(DataTx[i]);
			}

			for (int i = 0; i < DataRx.Count; i++)
			{
				r.DataRx.Add(DataRx[i]);
			}

			r.WithPec = WithPec;

			return r;
		}

		public ArrayListByte DataTx
		{
			get { return m_data_tx; }
		}

		public ArrayListByte DataRx
		{
			get { return m_data_rx; }
		}
	}
}
