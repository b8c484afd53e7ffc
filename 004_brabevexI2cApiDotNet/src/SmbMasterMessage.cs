/*
 * Defines the SMBus message classes that SmbMaster sends. A base holds a verified address, and
 * per-kind classes build on shared bases that add a command byte, the PEC flag, and a byte, word
 * or block of data. The address is verified whenever it is set, constructors included, and is
 * copied both on the way in and on the way out. So a message's address can change only through the
 * setter. Each Clone here builds a default instance and copies every property through its setter,
 * which verifies the address again. Read messages start with zero data that SmbMaster overwrites
 * after a transfer.
 */
using System;

namespace brabevex.I2cApi.DotNet
{
	////////////////////////////////////////////////////////////
	public abstract class SmbMasterMessage : ICloneable
	{
		#region Class Public Properties
		public I2cAddress Address
		{
			get
			{
				// A copy is returned, so changes made to the returned address do not reach the
				// message.
				return (I2cAddress) m_i2c_address.Clone();
			}
			set
			{
				// Verify the value is a properly configured SMB address
				value.VerifySMBAddress();
				m_i2c_address = (I2cAddress) value.Clone();
			}
		}
		#endregion

		#region Constructors
		protected SmbMasterMessage(I2cAddress i2c_address)
		{
			// Goes through the setter, so an address that fails VerifySMBAddress makes the
			// constructor throw.
			Address = i2c_address;
		}
		#endregion

		public abstract object Clone();

		private I2cAddress m_i2c_address;
	}

	#region SMB Quick Command
	////////////////////////////////////////////////////////////
	public sealed partial class SmbMasterMessageQuickCommand : SmbMasterMessage
	{
		public SmbMasterMessageQuickCommand()
			: base(new I2cAddress())
		{}

		public bool TxDirection
		{
			get
			{
				return m_tx_direction;
			}
			set
			{
				m_tx_direction = value;
			}
		}

		public override object Clone()
		{
			// Built with the default constructor and then given this message's address and
			// direction; the Clone methods below follow the same pattern.
			SmbMasterMessageQuickCommand msg = new SmbMasterMessageQuickCommand();
			msg.Address = Address;
			msg.TxDirection = TxDirection;
			return msg;
		}

		private bool m_tx_direction;
	}
	#endregion

	#region SMB Send Byte
	////////////////////////////////////////////////////////////
	public sealed partial class SmbMasterMessageSendByte : SmbMasterMessage
	{
		public SmbMasterMessageSendByte()
			: base(new I2cAddress())
		{}

		public byte Data
		{
			get
			{
				return m_data;
			}
			set
			{
				m_data = value;
			}
		}

		public bool WithPec
		{
			get
			{
				return m_with_pec;
			}
			set
			{
				m_with_pec = value;
			}
		}

		public override object Clone()
		{
			SmbMasterMessageSendByte msg = new SmbMasterMessageSendByte();
			msg.Address = Address;
			msg.Data= Data;
			msg.WithPec = WithPec;
			return msg;
		}

		private byte m_data;
		private bool m_with_pec;
	}
	#endregion

	#region SMB Receive Byte
	////////////////////////////////////////////////////////////
	public sealed partial class SmbMasterMessageReceiveByte : SmbMasterMessage
	{
		public SmbMasterMessageReceiveByte()
			: base(new I2cAddress())
		{}

		/// <summary>
		/// Set by SmbMaster after a successful receive, which overwrites any value set beforehand.
		/// </summary>
		public byte Data
		{
			get
			{
				return m_data;
			}
			set
			{
				m_data = value;
			}
		}

		public bool WithPec
		{
			get
			{
				return m_with_pec;
			}
			set
			{
				m_with_pec = value;
			}
		}

		public override object Clone()
		{
			SmbMasterMessageReceiveByte msg = new SmbMasterMessageReceiveByte();
			msg.Address = Address;
			msg.Data = Data;
			msg.WithPec = WithPec;
			return msg;
		}

		private byte m_data;
		private bool m_with_pec;
	}
	#endregion

	#region SMB Cmd Base
	////////////////////////////////////////////////////////////
	public abstract partial class SmbMasterMessageCmd : SmbMasterMessage
	{
		/// <summary>
		/// Shared by the command-based messages. Command is the SMBus command byte sent ahead of
		/// any data, and WithPec is passed to each native call.
		/// </summary>
		protected SmbMasterMessageCmd(I2cAddress i2c_address, byte cmd, bool with_pec)
			: base(i2c_address)
		{
			m_cmd = cmd;
			m_with_pec = with_pec;
		}

		public byte Command
		{
			get
			{
				return m_cmd;
			}
			set
			{
				m_cmd = value;
			}
		}

		public bool WithPec
		{
			get
			{
				return m_with_pec;
			}
			set
			{
				m_with_pec = value;
			}
		}
		private byte m_cmd;
		private bool m_with_pec;
	}
	#endregion

	#region SMB Cmd Byte Base
	////////////////////////////////////////////////////////////
	public abstract partial class SmbMasterMessageCmdByte : SmbMasterMessageCmd
	{
		protected SmbMasterMessageCmdByte(I2cAddress i2c_address, byte cmd, byte data, bool with_pec)
			: base(i2c_address, cmd, with_pec)
		{
			m_data = data;
		}

		public byte Data
		{
			get
			{
				return m_data;
			}
			set
			{
				m_data = value;
			}
		}
		private byte m_data;
	}
	#endregion

	#region SMB Write Byte
	////////////////////////////////////////////////////////////
	public sealed class SmbMasterMessageWriteByte : SmbMasterMessageCmdByte
	{
		public SmbMasterMessageWriteByte(I2cAddress i2c_address, byte cmd, byte data, bool with_pec)
			: base(i2c_address, cmd, data, with_pec)
		{}

		public SmbMasterMessageWriteByte()
			: base(new I2cAddress(), 0, 0, false)
		{}

		public override object Clone()
		{
			SmbMasterMessageWriteByte msg = new SmbMasterMessageWriteByte();
			msg.Address = Address;
			msg.Command = Command;
			msg.Data = Data;
			msg.WithPec = WithPec;
			return msg;
		}
	}
	#endregion

	////////////////////////////////////////////////////////////
	public sealed class SmbMasterMessageReadByte : SmbMasterMessageCmdByte
	{
		/// <summary>
		/// The data byte starts at 0 and is replaced by the byte read once the transfer succeeds.
		/// </summary>
		public SmbMasterMessageReadByte(I2cAddress i2c_address, byte cmd, bool with_pec)
			: base(i2c_address, cmd, 0, with_pec)
		{}

		public SmbMasterMessageReadByte()
			: base(new I2cAddress(), 0, 0, false)
		{}

		public override object Clone()
		{
			SmbMasterMessageReadByte msg = new SmbMasterMessageReadByte();
			msg.Address = Address;
			msg.Command = Command;
			// Data is copied too, so a clone taken after a transfer keeps the byte read.
			msg.Data = Data;
			msg.WithPec = WithPec;
			return msg;
		}
	}

	#region SMB Cmd Word Base
	////////////////////////////////////////////////////////////
	public abstract partial class SmbMasterMessageCmdWord : SmbMasterMessageCmd
	{
		protected SmbMasterMessageCmdWord(I2cAddress i2c_address, byte cmd, ushort data, bool with_pec)
			: base(i2c_address, cmd, with_pec)
		{
			m_data = data;
		}

		public ushort Data
		{
			get
			{
				return m_data;
			}
			set
			{
				m_data = value;
			}
		}
		private ushort m_data;
	}
	#endregion

	#region
	////////////////////////////////////////////////////////////
	public sealed class SmbMasterMessageWriteWord : SmbMasterMessageCmdWord
	{
		public SmbMasterMessageWriteWord(I2cAddress i2c_address, byte cmd, ushort data, bool with_pec)
			: base(i2c_address, cmd, data, with_pec)
		{}

		public SmbMasterMessageWriteWord()
			: base(new I2cAddress(), 0, 0, false)
		{}

		public override object Clone()
		{
			SmbMasterMessageWriteWord msg = new SmbMasterMessageWriteWord();
			msg.Address = Address;
			msg.Command = Command;
			msg.Data = Data;
			msg.WithPec = WithPec;
			return msg;
		}
	}
	#endregion
	
	#region
	////////////////////////////////////////////////////////////
	public sealed class SmbMasterMessageReadWord : SmbMasterMessageCmdWord
	{
		/// <summary>
		/// The word starts at 0 and holds the word read after SmbMaster's transfer.
		/// </summary>
		public SmbMasterMessageReadWord(I2cAddress i2c_address, byte cmd, bool with_pec)
			: base(i2c_address, cmd, 0, with_pec)
		{}

		public SmbMasterMessageReadWord()
			: base(new I2cAddress(), 0, 0, false)
		{}

		public override object Clone()
		{
			SmbMasterMessageReadWord msg = new SmbMasterMessageReadWord();
			msg.Address = Address;
			msg.Command = Command;
			msg.Data = Data;
			msg.WithPec = WithPec;
			return msg;
		}
	}
	#endregion
	
	////////////////////////////////////////////////////////////
	public sealed partial class SmbMasterMessageCmdProcessCall : SmbMasterMessageCmd
	{
		/// <summary>
		/// Both words start at 0. DataTx is what gets sent, and DataRx is set by the transfer.
		/// </summary>
		public SmbMasterMessageCmdProcessCall()
			: base(new I2cAddress(), 0, false)
		{}

		/////////////////////////////////////////////////
		// Class Public Properties
		////////////////////////////////////////////////////////////
		public ushort DataTx
		{
			get
			{
				return m_data_tx;
			}
			set
			{
				m_data_tx = value;
			}
		}

		////////////////////////////////////////////////////////////
		public ushort DataRx
		{
			get
			{
				return m_data_rx;
			}
			set
			{
				m_data_rx = value;
			}
		}

		public override object Clone()
		{
			SmbMasterMessageCmdProcessCall msg = new SmbMasterMessageCmdProcessCall();
			msg.Address = Address;
			msg.Command = Command;
			msg.DataTx = DataTx;
			// Both directions are copied, so a clone keeps the last reply along with the request.
			msg.DataRx = DataRx;
			msg.WithPec = WithPec;
			return msg;
		}

		private ushort m_data_tx;
		private ushort m_data_rx;
	}

	#region SMB Cmd Block Base
	////////////////////////////////////////////////////////////
	public abstract partial class SmbMasterMessageCmdBlock : SmbMasterMessageCmd
	{
		/// <summary>
		/// Copies the caller's list, so later changes by the caller do not affect the message.
		/// </summary>
		protected SmbMasterMessageCmdBlock(I2cAddress i2c_address, byte cmd, ArrayListByte data, bool with_pec)
			: base(i2c_address, cmd, with_pec)
		{
			m_data = (ArrayListByte)data.Clone();
		}

		/////////////////////////////////////////////////
		// Class Public Properties
		////////////////////////////////////////////////////////////
		public ArrayListByte Data
		{
			// The getter hands out the list itself, which is how SmbMaster fills a block read's
			// bytes into the message.
			get
			{
				return m_data;
			}
		}

		private ArrayListByte m_data;
	}
	#endregion
}
