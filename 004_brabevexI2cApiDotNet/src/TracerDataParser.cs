using System;

namespace brabevex.I2cApi.DotNet
{
	// parses the complete scope message part of the brabevex.I2cApi.TracerMessageList

	internal sealed partial class TracerDataParser
	{
		public TracerDataParser(TracerMessageList msgs)
		{
			m_msgs = msgs;
		}

		public ParsedTraceDataBase Parse(int index)
		{
			// Messages with index index+1 and above are bounded by StartReferences. Element
			// m_pos_start .. m_pos_stop forms one complete message.
			m_index = index;

			// start position of complete message

			m_pos_start = m_msgs.StartReferences[index];

			// stop position of complete message

			int index_next = index + 1;

			if (index_next < m_msgs.StartReferences.Count)
			{
				// stop position is last element before start of next message

				m_pos_stop = m_msgs.StartReferences[index_next] - 1;
			}
			else
			{
				// stop position is last element of message list

				m_pos_stop = m_msgs.LastElementIndex;
			}

			// parse complete message
			switch(m_msgs[m_pos_start].type)
			{
			// These entries carry no address or data, so only timestamps and the error kind are
			// parsed.
			case TracerMessageType.MSG_I2C_PROTOCOL_ERROR:
			case TracerMessageType.MSG_SMB_POWER_ON:
			case TracerMessageType.MSG_SMB_POWER_OFF:
				return ParseBackendError();
			
			default:
				return ParseBackend();
			}
		}

		// calculate the position of the first I2C data byte of a complete message.
		// also applicable for error messages because there is no data byte in
		// such messages!
		private void ParseFirstDataByteIndex(ParsedTraceData parsed_data)
		{
			bool start_condition_okay = true;

			if (parsed_data.i2c_address_status == ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE)
			{
				// there is a start condition and the address is not available

				if (parsed_data.start_cond == start_condition_okay)
				{
					// we have a repeated start condition

					// check if we have a HS message
					if (m_pos_start + 1 <= m_msgs.LastElementIndex)
					{
						TracerMessage msg_1 = m_msgs[m_pos_start + 1];

						// A first byte matching 00001xxx after a start is taken as an HS prefix,
						// so data begins one field later.
						if (msg_1.type == TracerMessageType.MSG_FRAME_DATA && (msg_1.data.data & 0xF8) == 0x08)
						{
							// HS message
							parsed_data.first_data_byte_index = m_pos_start + 2;
						}
						else
						{
							// repeat start condition on fields 0 and 1
							parsed_data.first_data_byte_index = m_pos_start + 1;
						}
					}
					else
					{
						// repeat start condition on fields 0 and 1
						parsed_data.first_data_byte_index = m_pos_start + 1;
					}
				}
				else
				{
					// address is not available but there is no start condition
					// => data starts on field 0
					parsed_data.first_data_byte_index = m_pos_start;
				}

				return;
			}

			// The 7-bit path skips the start field and the address field.
			if (parsed_data.i2c_address.IsTenBitAddress == false)
			{
				// 7-bit address
				parsed_data.first_data_byte_index = m_pos_start + 2;
				return;
			}
			else
			{
				if (parsed_data.data_direction == ParsedTraceData.DataDirection.DIRECTION_TX)
				{
					// 10-bit address and data direction is TX
					// (second ten bit address byte then contains the full address)
					parsed_data.first_data_byte_index = m_pos_start + 3;
				}
				else
				{
					// 10-bit address and data direction is RX
					parsed_data.first_data_byte_index = m_pos_start + 2;
				}

				return;
			}
		}

		// parses 10 bit address on TX
		private void ParseAddress10BitTx(I2cAddress addr, ref ParsedTraceData.I2cAddressStatus status)
		{
			// address will be set later on
			status = ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE;

			// check if we have a combined message
			bool combined_msg = m_combined_index >= 0 && m_index >= m_combined_index;

			// Walks backwards through complete messages to find the start that carried the 10-bit
			// address header. Inside a combined message it never walks past m_combined_index.
			for (int index = m_index; index >= 0; index--)
			{
				if (combined_msg && (index < m_combined_index)) break;

				int pos = m_msgs.StartReferences[index];

				// we need at least a start condition and two data messages:
				// first data byte and second data byte (handle also PMBus)
				// note: we take the WRITE/READ byte because we maybe have a repeated start
				if (m_msgs[pos].type         != TracerMessageType.MSG_FRAME_START) continue;
				// pos+1 and pos+2 are read without a bounds check against LastElementIndex.
				if (m_msgs[pos+1].type       != TracerMessageType.MSG_FRAME_DATA) continue;

				byte first_data_byte = m_msgs[pos+1].data.data;

				// data byte has to be 10 bit double byte
				if ((first_data_byte & 0xF9) != 0xF0) continue;

				// we have the first address byte and the confirmation

				// check if ack/nack is correct, otherwise it has been a repeated start condition or the like..

				if (m_msgs[pos+1].data.confirmation == TracerMessageDataConfirmation.DATA_CONFIRMATION_NACK)
				{
					// Only the first byte was seen, so this is a partial address: the high bits
					// 0x06 shifted left by 7 give bits 8..9. For example, 0xF6 gives 0x300.
					addr.SetAddress((ushort)((first_data_byte & 0x06) << 7), true);
					status = ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK_10BIT;
				}

				TracerMessage msg = m_msgs[pos+2];

				if (msg.type != TracerMessageType.MSG_FRAME_DATA) continue;

				// we have the second address byte

				// full address
				addr.SetAddress((ushort)(msg.data.data | ((first_data_byte & 0x06) << 7)), true);

				if (m_msgs[pos+1].data.confirmation == TracerMessageDataConfirmation.DATA_CONFIRMATION_ACK &&
					msg.data.confirmation == TracerMessageDataConfirmation.DATA_CONFIRMATION_ACK)
				{
					status = ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK;
				}
				else if (m_msgs[pos+1].data.confirmation == TracerMessageDataConfirmation.DATA_CONFIRMATION_NONE ||
						 msg.data.confirmation == TracerMessageDataConfirmation.DATA_CONFIRMATION_NONE)
				{
					status = ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NO_CONFIRMATION;
				}
				else if (m_msgs[pos+1].data.confirmation == TracerMessageDataConfirmation.DATA_CONFIRMATION_NACK ||
						 msg.data.confirmation == TracerMessageDataConfirmation.DATA_CONFIRMATION_NACK)
				{
					status = ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK;
				}

				break;
			}
		}

		// backend for parsing I2C related messages
		private ParsedTraceData ParseBackend()
		{
			// Order matters: the direction, address and start flag must be set before
			// ParseFirstDataByteIndex, and the data parse depends on first_data_byte_index.
			ParsedTraceData parsed_data = new ParsedTraceData();

			// find index of combined message
			FindCombinedStartIndex();

			// parse all parts of the complete message
			
			ParseStart(parsed_data);
			ParseStop(parsed_data);
			ParseDirection(parsed_data);
			ParseAddress(parsed_data);
			ParseStartTimestamps(parsed_data);
			ParseStopTimestamps(parsed_data);
			ParseFirstDataByteIndex(parsed_data);
			ParseData(parsed_data);
			ParseSpeed(parsed_data);

			return parsed_data;
		}

		// backend for communication errors
		private ParsedTraceDataError ParseBackendError()
		{
			ParsedTraceDataError parsed_error = new ParsedTraceDataError();

			ParseStartTimestamps(parsed_error);
			ParseStopTimestamps(parsed_error);

			switch(m_msgs[m_pos_start].type)
			{
			case TracerMessageType.MSG_I2C_PROTOCOL_ERROR:
				parsed_error.error_type = ParsedTraceDataError.ErrorType.I2C_PROTOCOL_ERROR;
				break;

			case TracerMessageType.MSG_SMB_POWER_ON:
				parsed_error.error_type = ParsedTraceDataError.ErrorType.SMB_POWER_ON;
				break;

			case TracerMessageType.MSG_SMB_POWER_OFF:
				parsed_error.error_type = ParsedTraceDataError.ErrorType.SMB_POWER_OFF;
				break;
			}

			return parsed_error;
		}

		private void FindCombinedStartIndex()
		{
			throw new NotImplementedException();
		}

		private void ParseStart(ParsedTraceData parsed_data)
		{
			throw new NotImplementedException();
		}

		private void ParseStop(ParsedTraceData parsed_data)
		{
			throw new NotImplementedException();
		}

		private void ParseDirection(ParsedTraceData parsed_data)
		{
			throw new NotImplementedException();
		}

		private void ParseAddress(ParsedTraceData parsed_data)
		{
			throw new NotImplementedException();
		}

		private void ParseStartTimestamps(ParsedTraceDataBase parsed_data)
		{
			throw new NotImplementedException();
		}

		private void ParseStopTimestamps(ParsedTraceDataBase parsed_data)
		{
			throw new NotImplementedException();
		}

		private void ParseData(ParsedTraceData parsed_data)
		{
			throw new NotImplementedException();
		}

		private void ParseSpeed(ParsedTraceData parsed_data)
		{
			throw new NotImplementedException();
		}

		// data members

		private TracerMessageList	m_msgs;
		private int					m_index;
		private int					m_combined_index;

		// complete message
		private int					m_pos_start;
		private int					m_pos_combined_start;
		private int					m_pos_stop;

	} // TracerDataParser
}
