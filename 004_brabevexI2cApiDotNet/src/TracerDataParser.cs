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
				// a live trace can end inside the header: what the list does not hold is not there
				if (pos+1 > m_msgs.LastElementIndex || m_msgs[pos+1].type != TracerMessageType.MSG_FRAME_DATA) continue;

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
					// no second byte follows the refused one: an earlier header is not this one's
					if (pos+2 > m_msgs.LastElementIndex || m_msgs[pos+2].type != TracerMessageType.MSG_FRAME_DATA) break;
				}

				if (pos+2 > m_msgs.LastElementIndex) continue;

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

		// find the first part message of the complete message that holds part message m_index
		private void FindCombinedStartIndex()
		{
			if (m_msgs.CombinedStartReferences.Count == 0)
			{
				m_combined_index = -1;
				m_pos_combined_start = m_pos_start;
				return;
			}

			int combined = m_msgs.CombinedStartReferences.GetLowerBound(m_pos_start);

			m_pos_combined_start = m_msgs.CombinedStartReferences[combined];
			m_combined_index = m_msgs.StartReferences.GetLowerBound(m_pos_combined_start);
		}

		private void ParseStart(ParsedTraceData parsed_data)
		{
			parsed_data.start_cond = m_msgs[m_pos_start].type == TracerMessageType.MSG_FRAME_START;
		}

		private void ParseStop(ParsedTraceData parsed_data)
		{
			parsed_data.stop_cond = m_msgs[m_pos_stop].type == TracerMessageType.MSG_FRAME_STOP;
		}

		// the R/W bit of the first byte after the start condition (also of a 10 bit header)
		private void ParseDirection(ParsedTraceData parsed_data)
		{
			parsed_data.data_direction = ParsedTraceData.DataDirection.DIRECTION_UNKNOWN;

			if (parsed_data.start_cond == false || m_pos_start + 1 > m_pos_stop) return;

			TracerMessage msg = m_msgs[m_pos_start + 1];

			if (msg.type != TracerMessageType.MSG_FRAME_DATA) return;

			if ((msg.data.data & 0x01) == 0)
			{
				parsed_data.data_direction = ParsedTraceData.DataDirection.DIRECTION_TX;
			}
			else
			{
				parsed_data.data_direction = ParsedTraceData.DataDirection.DIRECTION_RX;
			}
		}

		private void ParseAddress(ParsedTraceData parsed_data)
		{
			parsed_data.i2c_address = new I2cAddress();
			parsed_data.i2c_address_status = ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE;

			if (parsed_data.data_direction == ParsedTraceData.DataDirection.DIRECTION_UNKNOWN) return;

			TracerMessage msg = m_msgs[m_pos_start + 1];
			byte first_data_byte = msg.data.data;

			// a HS master code (00001xxx) carries no address
			if ((first_data_byte & 0xF8) == 0x08) return;

			if ((first_data_byte & 0xF8) != 0xF0)
			{
				// 7 bit address
				parsed_data.i2c_address.SetAddress((ushort)(first_data_byte >> 1), false);
				parsed_data.i2c_address_status = AddressStatus(msg.data.confirmation);
				return;
			}

			// 10 bit address: the full address is in the TX header of this message, or, after a
			// repeated start on RX, in the one of an earlier part of the complete message
			ParseAddress10BitTx(parsed_data.i2c_address, ref parsed_data.i2c_address_status);

			if (parsed_data.data_direction == ParsedTraceData.DataDirection.DIRECTION_RX &&
				parsed_data.i2c_address_status != ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE)
			{
				// the RX header byte itself confirms the address
				parsed_data.i2c_address_status = AddressStatus(msg.data.confirmation);
			}
		}

		private static ParsedTraceData.I2cAddressStatus AddressStatus(TracerMessageDataConfirmation confirmation)
		{
			switch(confirmation)
			{
			case TracerMessageDataConfirmation.DATA_CONFIRMATION_ACK:
				return ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK;
			case TracerMessageDataConfirmation.DATA_CONFIRMATION_NACK:
				return ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK;
			default:
				return ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NO_CONFIRMATION;
			}
		}

		// first stamped message of the part (ulong.MaxValue marks messages without time)
		private void ParseStartTimestamps(ParsedTraceDataBase parsed_data)
		{
			parsed_data.start_timestamp = ulong.MaxValue;

			for (int pos = m_pos_start; pos <= m_pos_stop; pos++)
			{
				parsed_data.start_timestamp = m_msgs[pos].timestamp;
				if (parsed_data.start_timestamp != ulong.MaxValue) break;
			}
		}

		// last stamped message of the part
		private void ParseStopTimestamps(ParsedTraceDataBase parsed_data)
		{
			parsed_data.stop_timestamp = ulong.MaxValue;

			for (int pos = m_pos_stop; pos >= m_pos_start; pos--)
			{
				parsed_data.stop_timestamp = m_msgs[pos].timestamp;
				if (parsed_data.stop_timestamp != ulong.MaxValue) break;
			}
		}

		private void ParseData(ParsedTraceData parsed_data)
		{
			parsed_data.data = new ArrayListByte();
			parsed_data.nack_pos = new ArrayListByte();

			for (int pos = parsed_data.first_data_byte_index; pos <= m_pos_stop; pos++)
			{
				TracerMessage msg = m_msgs[pos];

				if (msg.type != TracerMessageType.MSG_FRAME_DATA) continue;

				// on RX the master NACKs the last byte to end the read: that is no refusal
				bool last_rx_byte = parsed_data.data_direction == ParsedTraceData.DataDirection.DIRECTION_RX &&
					(pos == m_pos_stop || m_msgs[pos + 1].type == TracerMessageType.MSG_FRAME_STOP);

				if (msg.data.confirmation == TracerMessageDataConfirmation.DATA_CONFIRMATION_NACK && !last_rx_byte)
				{
					parsed_data.nack_pos.Add((byte)parsed_data.data.Count);
				}

				parsed_data.data.Add(msg.data.data);
			}
		}

		// a complete message opened by a HS master code runs at high speed
		private void ParseSpeed(ParsedTraceData parsed_data)
		{
			parsed_data.speed = ParsedTraceData.BusSpeed.UNKNOWN_SPEED;

			if (m_msgs[m_pos_combined_start].type != TracerMessageType.MSG_FRAME_START) return;

			parsed_data.speed = ParsedTraceData.BusSpeed.FULL_SPEED;

			if (m_pos_combined_start + 1 > m_msgs.LastElementIndex) return;

			TracerMessage msg = m_msgs[m_pos_combined_start + 1];

			if (msg.type == TracerMessageType.MSG_FRAME_DATA && (msg.data.data & 0xF8) == 0x08)
			{
				parsed_data.speed = ParsedTraceData.BusSpeed.HIGH_SPEED;
			}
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
