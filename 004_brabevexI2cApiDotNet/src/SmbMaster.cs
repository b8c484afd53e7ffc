/*
 * Runs SMBus transfers on a board through a native SMBus master. The general TransferData picks
 * the overload that matches the message's runtime type. Each overload verifies the address and
 * calls the matching native operation with the message's command, data and PEC flag. It then
 * passes the status to CheckStatus and only after that writes any bytes read back into the
 * message. A message of none of the listed types is left as it was, and no error is raised.
 */
namespace brabevex.I2cApi.DotNet
{
	public sealed partial class SmbMaster
	{
		public SmbMaster(Board board)
		{
			m_smb_master = new brabevex.I2cApi.Cpp.CSmbMaster(board.CppBoard);
		}

		public void TransferData(SmbMasterMessage msg)
		{
			// Each test returns on its match, so a message is sent once at most.
			SmbMasterMessageQuickCommand quick_command_msg_req = msg as SmbMasterMessageQuickCommand;
			if (quick_command_msg_req != null)
			{
				TransferData(quick_command_msg_req);
				return;
			}

			SmbMasterMessageSendByte send_byte_msg_req = msg as SmbMasterMessageSendByte;
			if (send_byte_msg_req != null)
			{
				TransferData(send_byte_msg_req);
				return;
			}

			SmbMasterMessageReceiveByte recv_byte_msg_req = msg as SmbMasterMessageReceiveByte;
			if (recv_byte_msg_req != null)
			{
				TransferData(recv_byte_msg_req);
				return;
			}

			SmbMasterMessageWriteByte write_byte_msg_req = msg as SmbMasterMessageWriteByte;
			if (write_byte_msg_req != null)
			{
				TransferData(write_byte_msg_req);
				return;
			}

			SmbMasterMessageReadByte read_byte_msg_req = msg as SmbMasterMessageReadByte;
			if (read_byte_msg_req != null)
			{
				TransferData(read_byte_msg_req);
				return;
			}

			SmbMasterMessageWriteWord write_word_msg_req = msg as SmbMasterMessageWriteWord;
			if (write_word_msg_req != null)
			{
				TransferData(write_word_msg_req);
				return;
			}

			SmbMasterMessageReadWord read_word_msg_req = msg as SmbMasterMessageReadWord;
			if (read_word_msg_req != null)
			{
				TransferData(read_word_msg_req);
				return;
			}

			SmbMasterMessageCmdProcessCall proc_call_msg_req = msg as SmbMasterMessageCmdProcessCall;
			if (proc_call_msg_req != null)
			{
				TransferData(proc_call_msg_req);
				return;
			}

			SmbMasterMessageBlockWrite block_write_msg_req = msg as SmbMasterMessageBlockWrite;
			if (block_write_msg_req != null)
			{
				TransferData(block_write_msg_req);
				return;
			}

			SmbMasterMessageBlockRead block_read_msg_req = msg as SmbMasterMessageBlockRead;
			if (block_read_msg_req != null)
			{
				TransferData(block_read_msg_req);
				return;
			}

			SmbMasterMessageBlockWriteRead block_write_read_msg_req = msg as SmbMasterMessageBlockWriteRead;
			if (block_write_read_msg_req != null)
			{
				TransferData(block_write_read_msg_req);
				return;
			}
		}

		public void TransferData(SmbMasterMessageQuickCommand msg)
		{
			// TxDirection is passed to the native quick command unchanged.
			CheckStatus(m_smb_master.QuickCommand(SmbAddress(msg), msg.TxDirection));
		}

		public void TransferData(SmbMasterMessageSendByte msg)
		{
			CheckStatus(m_smb_master.SendByte(SmbAddress(msg), msg.Data, msg.WithPec));
		}

		public void TransferData(SmbMasterMessageReceiveByte msg)
		{
			byte data;
			CheckStatus(m_smb_master.ReceiveByte(SmbAddress(msg), msg.WithPec, out data));
			// Assigned only after CheckStatus returns, so a failed read leaves Data at its earlier
			// value.
			msg.Data = data;
		}

		public void TransferData(SmbMasterMessageWriteByte msg)
		{
			CheckStatus(m_smb_master.WriteByte(SmbAddress(msg), msg.Command, msg.Data, msg.WithPec));
		}

		public void TransferData(SmbMasterMessageReadByte msg)
		{
			byte data;
			CheckStatus(m_smb_master.ReadByte(SmbAddress(msg), msg.Command, msg.WithPec, out data));
			msg.Data = data;
		}

		public void TransferData(SmbMasterMessageWriteWord msg)
		{
			CheckStatus(m_smb_master.WriteWord(SmbAddress(msg), msg.Command, msg.Data, msg.WithPec));
		}

		public void TransferData(SmbMasterMessageReadWord msg)
		{
			ushort data;
			CheckStatus(m_smb_master.ReadWord(SmbAddress(msg), msg.Command, msg.WithPec, out data));
			// The whole 16-bit word is stored here, and IrdMasterRx later splits it low byte
			// first.
			msg.Data = data;
		}

		public void TransferData(SmbMasterMessageCmdProcessCall msg)
		{
			ushort data;
			// DataTx is sent and the returned word lands in DataRx, so one message carries both
			// directions.
			CheckStatus(m_smb_master.ProcessCall(SmbAddress(msg), msg.Command, msg.DataTx, msg.WithPec, out data));
			msg.DataRx = data;
		}

		public void TransferData(SmbMasterMessageBlockWrite msg)
		{
			CheckStatus(m_smb_master.BlockWrite(SmbAddress(msg), msg.Command, msg.Data.ByteArray, msg.WithPec));
		}

		public void TransferData(SmbMasterMessageBlockRead msg)
		{
			byte[] data;
			CheckStatus(m_smb_master.BlockRead(SmbAddress(msg), msg.Command, msg.WithPec, out data));
			// The block bytes go into the message's existing list through ByteArray rather than
			// into a new list.
			msg.Data.ByteArray = data;
		}

		public void TransferData(SmbMasterMessageBlockWriteRead msg)
		{
			byte[] data;
			CheckStatus(m_smb_master.BlockWriteRead(SmbAddress(msg), msg.Command, msg.DataTx.ByteArray, msg.WithPec, out data));
			msg.DataRx.ByteArray = data;
		}

		/// <summary>
		/// The SMBus has 7-bit addresses only: a 10-bit one throws ExceptionSmbI2cAddress.
		/// </summary>
		private static byte SmbAddress(SmbMasterMessage msg)
		{
			I2cAddress address = msg.Address;
			address.VerifySMBAddress();
			return (byte)address.Address;
		}

		/// <summary>
		/// A failed transfer throws ExceptionSmbTransfer and leaves the message as it was: a byte
		/// not acknowledged, or, with PEC, a PEC byte read that does not match the CRC of the
		/// transfer (the data read is then not taken).
		/// </summary>
		private static void CheckStatus(brabevex.I2cApi.Cpp.SmbStatus status)
		{
			// Any status other than these two is treated as success and returns normally.
			if (status == brabevex.I2cApi.Cpp.SmbStatus.SMB_NACK)
				throw new ExceptionSmbTransfer("The SMBus slave has not acknowledged the transfer.");
			if (status == brabevex.I2cApi.Cpp.SmbStatus.SMB_PEC_ERROR)
				throw new ExceptionSmbTransfer("The PEC byte read does not match the data of the SMBus transfer.");
		}

		private brabevex.I2cApi.Cpp.CSmbMaster m_smb_master;
	}
}
