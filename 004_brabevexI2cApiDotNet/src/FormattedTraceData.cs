namespace brabevex.I2cApi.DotNet
{
	/// <summary>
	/// FormattedTraceData provides text representations of trace/scope data.
	/// </summary>
	public sealed partial class FormattedTraceData
	{
		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="msgs">Parsed trace messages</param>
		/// <param name="hwinfo">Hardware info</param>
		public FormattedTraceData(ParsedTracerMessageList msgs, HardwareInfo hwinfo)
		{
			m_msgs = msgs;
			m_hwinfo = hwinfo;
		}

		/// <summary>
		/// Returns a text representation of the message flags.
		/// </summary>
		/// <param name="index">Position of the parsed trace/scope message.</param>
		/// <returns>Text representation of the message flags.</returns>
		public string GetFlags(int index)
		{
			// Messages that are neither parsed data nor error entries yield an empty string, so a
			// caller always gets text back.
			ParsedTraceData msg1 = m_msgs[index] as ParsedTraceData;

			if (msg1 != null)
			{
				return GetFlags(msg1);
			}

			ParsedTraceDataError msg2 = m_msgs[index] as ParsedTraceDataError;

			if (msg2 != null)
			{
				return GetFlags(msg2);
			}

			// Any other message kind has no flag text.
			return "";
		}

		/// <summary>
		/// Returns a text represenation of the message number.
		/// </summary>
		/// <param name="index">Position of the parsed trace/scope message.</param>
		/// <returns>Text representation of the message number.</returns>
		public string GetMessageNo(int index)
		{
			// The number shown is the list position itself, so it changes if the list is filtered
			// or reordered.
			return index.ToString();
		}

		/// <summary>
		/// Returns a text represenation of the I2C data length.
		/// </summary>
		/// <param name="index">Position of the parsed trace/scope message.</param>
		/// <returns>Text representation of the I2C data length.</returns>
		/// <remarks>For SMB power on/off messages an empty string is returned.</remarks>
		public string GetLength(int index)
		{
			// Error and power messages carry no data, so they show an empty length column.
			ParsedTraceData msg = m_msgs[index] as ParsedTraceData;

			if (msg == null) return "";

			return msg.data.Count.ToString();
		}

		/// <summary>
		/// Returns a text represenation of the start timestamp
		/// in seconds relative to the start of the capture.
		/// </summary>
		/// <param name="index">Position of the parsed trace/scope message.</param>
		/// <param name="abs_time_offset">Start timestamp offset value.</param>
		/// <returns>Text represenation of the start timestamp
		/// in seconds relative to the start of the capture.</returns>
		public string GetAbsTime(int index, ulong abs_time_offset)
		{
			ParsedTraceDataBase msg = m_msgs[index];
			// The offset is subtracted from the start timestamp. An offset later than the start
			// wraps around the unsigned subtraction rather than going negative.
			return TimestampDiff2String(abs_time_offset, msg.start_timestamp);
		}

		/// <summary>
		/// Returns a text represenation of the idle time.
		/// </summary>
		/// <param name="index">Position of the parsed trace/scope message.</param>
		/// <returns>Text represenation of the idle time.</returns>
		/// <remarks>An empty string is returned if there was no idle time
		/// available or if this is the first parsed trace/scope message.</remarks>
		public string GetIdleTime(int index)
		{
			// no previous message available
			if (index < 1) return "";

			// Idle time is the gap from the stop of the previous message to the start of this one.
			// ulong.MaxValue marks a missing timestamp on either side.
			ParsedTraceDataBase msg_1 = m_msgs[index-1];
			ParsedTraceDataBase msg_2 = m_msgs[index];

			// check if stop timestamp of last message and
			// start timestamp of next message are valid
			if ((msg_2.start_timestamp != ulong.MaxValue &&
				 msg_1.stop_timestamp  != ulong.MaxValue))
			{
				return TimestampDiff2String(msg_1.stop_timestamp, msg_2.start_timestamp); 
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Returns the time duration of the message.
		/// </summary>
		/// <param name="index">Position of the parsed trace/scope message.</param>
		/// <returns>Text represenation of the duration of the message.</returns>
		public string GetMsgTime(int index)
		{
			ParsedTraceDataBase msg = m_msgs[index];
			return TimestampDiff2String(msg.start_timestamp, msg.stop_timestamp);
		}

		// convert message flags to text
		private string GetFlags(ParsedTraceData msg)
		{
			// Each section has a fixed width (5 + 3 + 3 + 2 characters) so the flags line up in a
			// column. An address status not listed leaves s null, and the appends that follow then
			// start from empty.
			string s = null;

			// address status

			switch(msg.i2c_address_status)
			{
			case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE:
			case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NO_CONFIRMATION:
				s = "     ";
				break;
			case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK:
			case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK_10BIT:
				s = "ADDR ";
				break;
			case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK:
				// An acknowledged address still shows NACK when any data byte was not
				// acknowledged.
				if (msg.nack_pos.Count == 0)
				{
					s = "OK   ";
				}
				else
				{
					s = "NACK ";
				}
				break;
			}

			// data direction
			switch(msg.data_direction)
			{
			case ParsedTraceData.DataDirection.DIRECTION_TX: s += "TX "; break;
			case ParsedTraceData.DataDirection.DIRECTION_RX: s += "RX "; break;
			default: s += "   "; break;
			}

			// start/stop condition
			if (msg.start_cond && msg.stop_cond)
			{
				s += "SP ";
			}
			else if (msg.start_cond)
			{
				s += "S  ";
			}
			else if (msg.stop_cond)
			{
				s += " P ";
			}
			else
			{
				s += "   ";
			}

			// bus speed
			switch(msg.speed)
			{
			// FULL_SPEED is shown as "LS", not "FS".
			case ParsedTraceData.BusSpeed.FULL_SPEED: s += "LS"; break;
			case ParsedTraceData.BusSpeed.HIGH_SPEED: s += "HS"; break;
			default: s += "  "; break;
			}

			return s;
		}

		// convert message flags of error messages to text
		private string GetFlags(ParsedTraceDataError msg)
		{
			switch(msg.error_type)
			{
			case ParsedTraceDataError.ErrorType.I2C_PROTOCOL_ERROR:
				return "I2C PROTOCOL ";

			case ParsedTraceDataError.ErrorType.SMB_POWER_ON:
				return "SMB POWER ON ";

			case ParsedTraceDataError.ErrorType.SMB_POWER_OFF:
				return "SMB POWER OFF";
			}

			// Padded to the 13-character width of the other error labels.
			return "             ";
		}

		// convert timestamp difference to text
		private string TimestampDiff2String(ulong ts_1, ulong ts_2)
		{
			// ulong.MaxValue means the timestamp is unavailable, so no duration is printed.
			if (ts_1 == ulong.MaxValue) return "";
			if (ts_2 == ulong.MaxValue) return "";

			// Unsigned subtraction: if ts_2 is earlier than ts_1 the result wraps to a huge value
			// instead of going negative.
			ulong diff = ts_2-ts_1;

			return new ParsedTimestamp(diff, m_hwinfo.timestamp_timebase).ToString();
		}

		/// <summary>
		/// Returns a text represenation of the I2C address.
		/// </summary>
		/// <param name="index">Position of the parsed trace/scope message.</param>
		/// <returns>Text representation of the I2C address, e.g. 0x50 (7 bit) or 0x150 (10 bit).</returns>
		/// <remarks>An empty string is returned for error and power messages
		/// and if no address is available.</remarks>
		public string GetI2cAddress(int index)
		{
			ParsedTraceData msg = m_msgs[index] as ParsedTraceData;

			if (msg == null) return "";

			if (msg.i2c_address_status == ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE) return "";

			// Two hex digits for 7-bit and three for 10-bit addresses.
			if (msg.i2c_address.IsTenBitAddress == false)
			{
				return "0x" + msg.i2c_address.Address.ToString("X2");
			}
			else
			{
				return "0x" + msg.i2c_address.Address.ToString("X3");
			}
		}

		/// <summary>
		/// Returns a text represenation of the I2C data.
		/// </summary>
		/// <param name="index">Position of the parsed trace/scope message.</param>
		/// <returns>Text representation of the data bytes, hex and space-separated, e.g. "12 AB".</returns>
		/// <remarks>For error and power messages an empty string is returned.</remarks>
		public string GetData(int index)
		{
			ParsedTraceData msg = m_msgs[index] as ParsedTraceData;

			if (msg == null) return "";

			System.Text.StringBuilder s = new System.Text.StringBuilder();

			for (int i = 0; i < msg.data.Count; i++)
			{
				if (i > 0) s.Append(" ");
				s.Append(msg.data[i].ToString("X2"));
			}

			return s.ToString();
		}

		// data members

		private ParsedTracerMessageList	m_msgs;
		private HardwareInfo			m_hwinfo;
	}
}
