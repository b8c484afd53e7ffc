/*
 * Describes traced SMBus transfers as an object hierarchy. The abstract base holds the
 * packet-error-code flag and the quick-command direction bit. Intermediate abstract classes add
 * payload fields: a bare data byte, or a command byte with its name plus a byte, a word or a byte
 * block. Eleven sealed classes, one per transfer kind, each report their kind through get_Type and
 * copy themselves through Clone. Callers can switch on the enum value instead of testing types.
 */
namespace brabevex.I2cApi.DotNet
{
	#region Smb-Tracer messages

	//----------------------------------------------------------------------
	// @class SmbTracerMessage
	//----------------------------------------------------------------------
	public abstract class SmbTracerMessage
	{
		/// <summary>
		/// Values run from 0 to 10 in declaration order, so QUICK_COMMAND is 0 and
		/// BLOCK_WRITE_READ_PROCESS_CALL is 10; inserting or reordering members changes any integer
		/// value stored or compared elsewhere.
		/// </summary>
		public enum MessageType
		{
			QUICK_COMMAND,
			SEND_BYTE,
			RECEIVE_BYTE,
			WRITE_BYTE,
			READ_BYTE,
			WRITE_WORD,
			READ_WORD,
			PROCESS_CALL,
			BLOCK_WRITE,
			BLOCK_READ,
			BLOCK_WRITE_READ_PROCESS_CALL
		}

		/// <summary>
		/// Whether the transfer carried a packet error code.
		/// </summary>
		public bool pec;
		/// <summary>
		/// The direction bit of a quick command: true for a write.
		/// </summary>
		public bool tx_direction;

		/// <summary>
		/// Each override creates a fresh instance of its own sealed type and assigns the fields it
		/// copies one by one; the result is typed object, so callers must cast it back.
		/// </summary>
		public abstract object Clone();

		/// <summary>
		/// Each sealed class returns one fixed member, and each of the eleven members belongs to
		/// exactly one class.
		/// </summary>
		public abstract MessageType get_Type();
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageByte
	//----------------------------------------------------------------------
	public abstract class SmbTracerMessageByte : SmbTracerMessage
	{
		/// <summary>
		/// Payload of the transfers that carry no command byte, namely send byte and receive byte.
		/// </summary>
		public byte data_byte;
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageCmd
	//----------------------------------------------------------------------
	public abstract class SmbTracerMessageCmd : SmbTracerMessage
	{
		/// <summary>
		/// Command code sent before the data; command_name travels with it and is cloned alongside
		/// it.
		/// </summary>
		public byte command;
		public string command_name;
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageCmdBlock
	//----------------------------------------------------------------------
	public abstract class SmbTracerMessageCmdBlock : SmbTracerMessageCmd
	{
		/// <summary>
		/// The block subclasses clone this through ArrayListByte.Clone, so it must be non-null
		/// before Clone is called.
		/// </summary>
		public ArrayListByte data;
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageCmdByte
	//----------------------------------------------------------------------
	public abstract class SmbTracerMessageCmdByte : SmbTracerMessageCmd
	{
		/// <summary>
		/// Single data byte that follows the command byte, used by the write byte and read byte
		/// messages.
		/// </summary>
		public byte data_byte;
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageCmdWord
	//----------------------------------------------------------------------
	public abstract class SmbTracerMessageCmdWord : SmbTracerMessageCmd
	{
		/// <summary>
		/// Sixteen-bit payload that follows the command byte, used by the write word and read word
		/// messages.
		/// </summary>
		public ushort data_word;
	}

	//---------------------------------------------------------------------
	// @class SmbTracerMessageQuickCommand
	//----------------------------------------------------------------------
	public sealed class SmbTracerMessageQuickCommand : SmbTracerMessage
	{
		public override object Clone()
		{
			SmbTracerMessageQuickCommand r = new SmbTracerMessageQuickCommand();

			r.pec = pec;
			// The direction bit is the only payload a quick command has besides pec, so it is
			// copied here.
			r.tx_direction = tx_direction;

			return r;
		}

		public override MessageType get_Type()
		{
			return MessageType.QUICK_COMMAND;
		}

	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageSendByte
	//----------------------------------------------------------------------
	public sealed class SmbTracerMessageSendByte : SmbTracerMessageByte
	{
		public override object Clone()
		{
			SmbTracerMessageSendByte r = new SmbTracerMessageSendByte();

			r.pec = pec;
			// A send byte has no command, so pec and the data byte make up the whole copy.
			r.data_byte = data_byte;

			return r;
		}

		public override MessageType get_Type()
		{
			return MessageType.SEND_BYTE;
		}
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageReceiveByte
	//----------------------------------------------------------------------
	public sealed class SmbTracerMessageReceiveByte : SmbTracerMessageByte
	{
		public override object Clone()
		{
			SmbTracerMessageReceiveByte r = new SmbTracerMessageReceiveByte();

			r.pec = pec;
			r.data_byte = data_byte;

			return r;
		}

		public override MessageType get_Type()
		{
			return MessageType.RECEIVE_BYTE;
		}
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageWriteByte
	//----------------------------------------------------------------------
	public sealed class SmbTracerMessageWriteByte : SmbTracerMessageCmdByte
	{
		public override object Clone()
		{
			SmbTracerMessageWriteByte r = new SmbTracerMessageWriteByte();

			r.command = command;
			// string.Clone returns the same instance because strings are immutable; the call
			// throws NullReferenceException when command_name is null, so a name must be set
			// before any command message is cloned.
			r.command_name = command_name.Clone() as string;
			r.pec = pec;
			r.data_byte = data_byte;

			return r;
		}

		public override MessageType get_Type()
		{
			return MessageType.WRITE_BYTE;
		}
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageReadByte
	//----------------------------------------------------------------------
	public sealed class SmbTracerMessageReadByte : SmbTracerMessageCmdByte
	{
		public override object Clone()
		{
			SmbTracerMessageReadByte r = new SmbTracerMessageReadByte();

			r.command = command;
			r.command_name = command_name.Clone() as string;
			r.pec = pec;
			r.data_byte = data_byte;

			return r;
		}

		public override MessageType get_Type()
		{
			return MessageType.READ_BYTE;
		}
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageWriteWord
	//----------------------------------------------------------------------
	public sealed class SmbTracerMessageWriteWord : SmbTracerMessageCmdWord
	{
		public override object Clone()
		{
			SmbTracerMessageWriteWord r = new SmbTracerMessageWriteWord();

			r.command = command;
			r.command_name = command_name.Clone() as string;
			r.pec = pec;
			r.data_word = data_word;

			return r;
		}

		public override MessageType get_Type()
		{
			return MessageType.WRITE_WORD;
		}
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageReadWord
	//----------------------------------------------------------------------
	public sealed class SmbTracerMessageReadWord : SmbTracerMessageCmdWord
	{
		public override object Clone()
		{
			SmbTracerMessageReadWord r = new SmbTracerMessageReadWord();

			r.command = command;
			r.command_name = command_name.Clone() as string;
			r.pec = pec;
			r.data_word = data_word;

			return r;
		}

		public override MessageType get_Type()
		{
			return MessageType.READ_WORD;
		}
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageProcessCall
	//----------------------------------------------------------------------
	public sealed class SmbTracerMessageProcessCall : SmbTracerMessageCmd
	{
		/// <summary>
		/// Word written to the device as the process call argument.
		/// </summary>
		public ushort data_word;
		/// <summary>
		/// Word the device returned for the same call, kept apart from the argument so both sides
		/// of the exchange stay visible.
		/// </summary>
		public ushort result_word;

		public override object Clone()
		{
			SmbTracerMessageProcessCall r = new SmbTracerMessageProcessCall();

			r.command = command;
			r.command_name = command_name.Clone() as string;
			r.pec = pec;
			r.data_word = data_word;
			r.result_word = result_word;

			return r;
		}

		public override MessageType get_Type()
		{
			return MessageType.PROCESS_CALL;
		}
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageBlockWrite
	//----------------------------------------------------------------------
	public sealed class SmbTracerMessageBlockWrite : SmbTracerMessageCmdBlock
	{
		public override object Clone()
		{
			SmbTracerMessageBlockWrite r = new SmbTracerMessageBlockWrite();

			r.command = command;
			r.command_name = command_name.Clone() as string;
			r.pec = pec;
			// The cast relies on ArrayListByte.Clone yielding an ArrayListByte; any other result
			// would raise InvalidCastException here.
			r.data = (ArrayListByte)data.Clone();

			return r;
		}

		public override MessageType get_Type()
		{
			return MessageType.BLOCK_WRITE;
		}
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageBlockRead
	//----------------------------------------------------------------------
	public sealed class SmbTracerMessageBlockRead : SmbTracerMessageCmdBlock
	{
		public override object Clone()
		{
			SmbTracerMessageBlockRead r = new SmbTracerMessageBlockRead();

			r.command = command;
			r.command_name = command_name.Clone() as string;
			r.pec = pec;
			// A null data list makes this line throw, the same as in the block write message.
			r.data = (ArrayListByte)data.Clone();

			return r;
		}

		public override MessageType get_Type()
		{
			return MessageType.BLOCK_READ;
		}
	}

	//----------------------------------------------------------------------
	// @class SmbTracerMessageBlockWriteRead
	//----------------------------------------------------------------------
	public sealed class SmbTracerMessageBlockWriteRead : SmbTracerMessageCmd
	{
		/// <summary>
		/// Derives from SmbTracerMessageCmd rather than the block base, so it declares its own list
		/// for the bytes written.
		/// </summary>
		public ArrayListByte data;
		/// <summary>
		/// Bytes read back in the same transaction, stored separately from the bytes written.
		/// </summary>
		public ArrayListByte data_result;

		public override object Clone()
		{
			SmbTracerMessageBlockWriteRead r = new SmbTracerMessageBlockWriteRead();

			r.command = command;
			r.command_name = command_name.Clone() as string;
			r.pec = pec;
			r.data = (ArrayListByte)data.Clone();
			// Both lists are cloned independently, so both data and data_result must be non-null
			// for Clone to succeed.
			r.data_result = (ArrayListByte)data_result.Clone();

			return r;
		}

		public override MessageType get_Type()
		{
			// The combined block write and read transfer maps to the enum member that names the
			// process call form.
			return MessageType.BLOCK_WRITE_READ_PROCESS_CALL;
		}
	}
	#endregion // Smb-Tracer messages
}
