namespace brabevex.I2cApi.DotNet
{
	public sealed partial class SmbMaster
	{
		public SmbMaster(Board board)
		{
			m_smb_master = new brabevex.I2cApi.Cpp.CSmbMaster(board.CppBoard);
		}

		/// <summary>
		/// Dispatches on the concrete message type to the typed overload. A message of any other
		/// type is silently ignored. Each test is exact for a sealed class, so the order of the
		/// tests does not matter.
		/// </summary>
		public void TransferData(SmbMasterMessage msg)
		{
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

		private brabevex.I2cApi.Cpp.CSmbMaster m_smb_master;
	}
}
