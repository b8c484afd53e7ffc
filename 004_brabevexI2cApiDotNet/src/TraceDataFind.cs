using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace brabevex.I2cApi.DotNet
{
	/// <summary>
	/// TraceDataFind searches for messages in trace/scope data using several criterions.
	/// </summary>
	public sealed class TraceDataFind
	{
		/// <summary>Status of the I2C address.</summary>
		public enum I2cAddressStatus
		{
			/// <summary>Don't care.</summary>
			I2C_ADDRESS_DONT_CARE		= 0,
			/// <summary>Address has not been confirmed.</summary>
			I2C_ADDRESS_NO_CONFIRMATION,
			/// <summary>Address in NACK.</summary>
			I2C_ADDRESS_NACK,
			/// <summary>Address is OK.</summary>
			I2C_ADDRESS_OK
		}

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="msgs">Parsed trace messages</param>
		/// <param name="hwinfo">Hardware info</param>
		public TraceDataFind(ParsedTracerMessageList msgs, HardwareInfo hwinfo)
		{
			m_msgs					= msgs;
			m_hwinfo				= hwinfo;
			m_addr					= new ArrayList();
			m_addr_status			= I2cAddressStatus.I2C_ADDRESS_DONT_CARE;
			m_data_length_tx_min	= int.MinValue;
			m_data_length_tx_max	= int.MaxValue;
			m_data_length_rx_min	= int.MinValue;
			m_data_length_rx_max	= int.MaxValue;
			m_tx_data				= new ArrayListByte();
			m_rx_data				= new ArrayListByte();
			m_tx_dont_care			= new ArrayListByte();
			m_rx_dont_care			= new ArrayListByte();
			m_nack					= false;
			m_idle_time_min			= 0;
			m_idle_time_max			= ulong.MaxValue;
			m_msg_time_min			= 0;
			m_msg_time_max			= ulong.MaxValue;
			m_average_bitrate_min	= 0.0;
			m_average_bitrate_max	= double.MaxValue;
			m_i2c_protocol_error	= false;
			m_smb_power				= false;
		}

		/// <summary>I2C addresses.</summary>
		public ArrayList I2cAddresses { get { return m_addr; } }

		/// <summary>Address status.</summary>
		public I2cAddressStatus I2cAddressesStatus { get { return m_addr_status; } set { m_addr_status = value; } }

		/// <summary>Minimum data length of TX messages.</summary>
		public int DataLengthTxMin { get { return m_data_length_tx_min; } set { m_data_length_tx_min = value; } }

		/// <summary>Maximum data length of TX messages</summary>
		public int DataLengthTxMax { get { return m_data_length_tx_max; } set { m_data_length_tx_max = value; } }

		/// <summary>Minimum data length of RX messages.</summary>
		public int DataLengthRxMin { get { return m_data_length_rx_min; } set { m_data_length_rx_min = value; } }

		/// <summary>Maximum data length of RX messages</summary>
		public int DataLengthRxMax { get { return m_data_length_rx_max; } set { m_data_length_rx_max = value; } }

		/// <summary>
		/// Data bytes of TX messages.
		/// </summary>
		/// <remarks>
		/// By defining <see cref="TxData"/> and <see cref="RxData"/>
		/// the search to find so called combined message, that consists
		/// of both direction TX and RX.
		/// <para>If <see cref="TxData"/> or <see cref="RxData"/> is not defined
		/// both defines are ignored!</para></remarks>
		public ArrayListByte TxData { get { return m_tx_data; } }
		/// <summary>
		/// Don't care bytes corresponding to <see cref="TxData"/>.
		/// Number of <see cref="TxData"/> and <see cref="TxDontCare"/>
		/// must be the same.
		/// </summary>
		public ArrayListByte TxDontCare { get { return m_tx_dont_care; } }

		/// <summary>
		/// Data bytes of RX messages.
		/// </summary>
		/// <remarks>
		/// By defining <see cref="TxData"/> and <see cref="RxData"/>
		/// the search to find so called combined message, that consists
		/// of both direction TX and RX.
		/// <para>If <see cref="TxData"/> or <see cref="RxData"/> is not defined
		/// both defines are ignored!</para></remarks>
		public ArrayListByte RxData { get { return m_rx_data; } }
		/// <summary>
		/// Don't care bytes corresponding to <see cref="RxData"/>.
		/// Number of <see cref="RxData"/> and <see cref="RxDontCare"/>
		/// must be the same.
		/// </summary>
		public ArrayListByte RxDontCare { get { return m_rx_dont_care; } }

		/// <summary>
		/// True if NACK is available, false otherwise.
		/// </summary>
		public bool DataNack { [return: MarshalAs(UnmanagedType.U1)] get { return m_nack; } [param: MarshalAs(UnmanagedType.U1)]  set { m_nack = value; } }

		/// <summary>
		/// Minimum idle time of the message in nanoseconds.
		/// </summary>
		public ulong IdleTimeMin { get { return m_idle_time_min; } set { m_idle_time_min = value; } }

		/// <summary>
		/// Maximum idle time of the message in nanoseconds.
		/// </summary>
		public ulong IdleTimeMax { get { return m_idle_time_max; } set { m_idle_time_max = value; } }

		/// <summary>
		/// Minimum duration of the message in nanoseconds.
		/// </summary>
		public ulong MsgTimeMin { get { return m_msg_time_min; } set { m_msg_time_min = value; } }

		/// <summary>
		/// Maximum duration of the message in nanoseconds.
		/// </summary>
		public ulong MsgTimeMax { get { return m_msg_time_max; } set { m_msg_time_max = value; } }

		/// <summary>
		/// Minimum average bitrate of the message in Hz.
		/// </summary>
		/// <remarks>The bus above the corresponding
		/// level has to have a level greater than this
		/// value.</remarks>
		public double AverageBitrateMin { get { return m_average_bitrate_min; } set { m_average_bitrate_min = value; } }

		/// <summary>
		/// Maximum average bitrate of the message in Hz.
		/// </summary>
		/// <remarks>The bus level above the corresponding
		/// level has to have a level smaller than this
		/// value.</remarks>
		public double AverageBitrateMax { get { return m_average_bitrate_max; } set { m_average_bitrate_max = value; } }

		/// <summary>
		/// True if I2C protocol error is available, false otherwise.
		/// </summary>
		public bool I2cProtocolError { [return: MarshalAs(UnmanagedType.U1)] get { return m_i2c_protocol_error; } [param: MarshalAs(UnmanagedType.U1)] set { m_i2c_protocol_error = value; } }

		/// <summary>
		/// True if SMB power on/off is available, false otherwise.
		/// </summary>
		public bool SmbPower { [return: MarshalAs(UnmanagedType.U1)] get { return m_smb_power; } [param: MarshalAs(UnmanagedType.U1)] set { m_smb_power = value; } }

		/// <summary>
		/// Search to the previous messages.
		/// </summary>
		/// <param name="start_index">The index of the parsed trace/scope message that initiates
		/// the search. The search is active inclusive of this message or
		/// excluding this message - depending on the foluowing parameter.</param>
		/// <param name="first_search">True if start_index is the first message to be search.
		/// False if the search should start at start_index-1.</param>
		/// <returns>The index of the message found or the end marker
		/// of the list (ParsedTracerMessageList.EndMarker).</returns>
		/// <remarks>The intend of this argument is to start a search
		/// on trace data (several messages) starting at
		/// a given index. Usually you start a search at index 0 to
		/// find the first message. After the rund you can start
		/// another search at index 0 but you should set the
		/// first_search argument to false to omit repeated detection
		/// on thr same message.</remarks>
		public int SearchPrev(int start_index, [MarshalAs(UnmanagedType.U1)] bool first_search)
		{
			// check if we have a combined message that consists of TX and RX message
			if (m_tx_data.Count != 0 && m_rx_data.Count != 0)
			{
				return SearchPrevBackendCombined(start_index, first_search);
			}
			else
			{
				return SearchPrevBackendStd(start_index, first_search);
			}
		}

		/// <summary>
		/// Search to the next messages.
		/// </summary>
		/// <param name="start_index">The index of the parsed trace/scope message that initiates
		/// the search. The search is active inclusive of this message or
		/// excluding this message - depending on the foluowing parameter.</param>
		/// <param name="first_search">True if start_index is the first message to be search.
		/// False if the search should start at start_index+1.</param>
		/// <returns>The index of the message found or the end marker
		/// of the list (ParsedTracerMessageList.EndMarker).</returns>
		/// <remarks>The intend of this argument is to start a search
		/// on trace data (several messages) starting at
		/// a given index. Usually you start a search at index 0 to
		/// find the first message. After the run you can start
		/// another search at index 0 but you should set the
		/// first_search argument to false to omit repeated detection
		/// on the same message.</remarks>
		public int SearchNext(int start_index, [MarshalAs(UnmanagedType.U1)] bool first_search)
		{
			// check if we have a combined message that consists of TX and RX message
			if (m_tx_data.Count != 0 && m_rx_data.Count != 0)
			{
				return SearchNextBackendCombined(start_index, first_search);
			}
			else
			{
				return SearchNextBackendStd(start_index, first_search);
			}
		}

		// returns true if address is available, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool MatchAddress(ParsedTraceData msg)
		{
			// An empty address list matches every address.
			if (m_addr.Count == 0) return true;

			for (int addr_index = 0; addr_index < m_addr.Count; addr_index++)
			{
				// Comparison uses I2cAddress's == operator. An entry that is not an I2cAddress
				// becomes null through the cast.
				if (msg.i2c_address == m_addr[addr_index] as I2cAddress)
				{
					return true;
				}
			}

			return false;
		}

		// returns true if address status is available, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool MatchAddressStatus(ParsedTraceData msg)
		{
			if (m_addr_status == I2cAddressStatus.I2C_ADDRESS_DONT_CARE) return true;
			
			switch(msg.i2c_address_status)
			{
			case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NO_CONFIRMATION:
				return m_addr_status == I2cAddressStatus.I2C_ADDRESS_NO_CONFIRMATION;
			case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK:
			// Both 7-bit and 10-bit NACK statuses fall under the single NACK criterion.
			case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK_10BIT:
				return m_addr_status == I2cAddressStatus.I2C_ADDRESS_NACK;
			case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK:
				return m_addr_status == I2cAddressStatus.I2C_ADDRESS_OK;
			}

			// NOT_AVAILABLE never matches once a status criterion is set.
			return false;
		}

		// returns true if TX data length is available, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool MatchDataLengthTx(ParsedTraceData msg)
		{
			// Length counts only acknowledged data bytes, not msg.data.Count.
			if (msg.NumberOfAckDataBytes >= m_data_length_tx_min &&
				msg.NumberOfAckDataBytes <= m_data_length_tx_max)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		// returns true if RX data length is available, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool MatchDataLengthRx(ParsedTraceData msg)
		{
			if (msg.NumberOfAckDataBytes >= m_data_length_rx_min &&
				msg.NumberOfAckDataBytes <= m_data_length_rx_max)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		// returns true if TX data is available, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool MatchDataTx(ParsedTraceData msg)
		{
			// Data and mask lists of different lengths reject every message rather than throwing.
			if (m_tx_data.Count != m_tx_dont_care.Count)
			{
				return false;
			}

			// A non-empty RX pattern with no TX pattern rejects every TX message.
			if (m_tx_data.Count == 0 && m_rx_data.Count != 0)
			{
				return false;
			}

			for (int i = 0; i < m_tx_data.Count; i++)
			{
				if (i > msg.data.Count-1)
				{
					// index is out of range
					return false;
				}

				// A mask bit of 1 means the bit is compared and 0 means don't care. For example,
				// mask 0xF0 with data 0x50 matches any byte 0x5x.
				if ((msg.data[i] & m_tx_dont_care[i]) != (m_tx_dont_care[i] & m_tx_data[i]))
				{
					// at least one data byte is not available
					return false;
				}
			}

			// all data bytes are available
			return true;
		}

		// returns true if RX data is available, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool MatchDataRx(ParsedTraceData msg)
		{
			if (m_rx_data.Count != m_rx_dont_care.Count)
			{
				return false;
			}

			if (m_tx_data.Count != 0 && m_rx_data.Count == 0)
			{
				return false;
			}

			for (int i = 0; i < m_rx_data.Count; i++)
			{
				if (i > msg.data.Count-1)
				{
					// index is out of range
					return false;
				}

				if ((msg.data[i] & m_rx_dont_care[i]) != (m_rx_dont_care[i] & m_rx_data[i]))
				{
					// at least one data byte is not available
					return false;
				}
			}

			// all data bytes are available
			return true;
		}

		// returns true if available, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool MatchDataNack(ParsedTraceData msg)
		{
			// With the NACK criterion off, every message passes.
			if (m_nack == false) return true;

			return msg.nack_pos.Count > 0;
		}

		// returns true if idle time is available, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool MatchIdleTime(int index)
		{
			// Used with pos+1 from the combined search, so an index past the end must fail here.
			if (index > m_msgs.Count-1)
			{
				return false;
			}

			// first message has no idle time..
			if (index == 0)
			{
				// The first message has no predecessor, so its idle time cannot be measured and it
				// passes.
				return true;
			}

			ParsedTraceDataBase msg_1 = m_msgs[index-1];
			ParsedTraceDataBase msg_2 = m_msgs[index];

			// Missing timestamps (ulong.MaxValue) are not filtered here, so the difference can
			// wrap to a large value.
			ulong diff = (ulong)((msg_2.start_timestamp - msg_1.stop_timestamp) * 1e9 / m_hwinfo.timestamp_timebase);

			if (diff >= m_idle_time_min && diff <= m_idle_time_max)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		// returns true if message time is available, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool MatchMsgTime(ParsedTraceData msg)
		{
			ulong diff = (ulong)((msg.stop_timestamp - msg.start_timestamp) * 1e9 / m_hwinfo.timestamp_timebase);

			if (diff >= m_msg_time_min && diff <= m_msg_time_max)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		// returns true if average bitrate is available, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool MatchAverageBitrate(ParsedTraceData msg)
		{
			// total number of bits in data message
			// 8 data + 1 ack/nack bits * number of bytes
			double msg_bits = (msg.data.Count * 9.0);

			// time of message in seconds
			double msg_time = (msg.stop_timestamp - msg.start_timestamp) / (double)m_hwinfo.timestamp_timebase;

			// average bitrate
			double average_bitrate = msg_bits/msg_time;

			if (average_bitrate >= m_average_bitrate_min && average_bitrate <= m_average_bitrate_max)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool Match(ParsedTraceDataError msg)
		{
			bool smb_power_okay = true;

			switch(msg.error_type)
			{
			case ParsedTraceDataError.ErrorType.I2C_PROTOCOL_ERROR:
				// An error message matches when its kind is selected, or when no criterion at all
				// is set.
				if (m_i2c_protocol_error == smb_power_okay) return true;
				break;

			case ParsedTraceDataError.ErrorType.SMB_POWER_ON:
			case ParsedTraceDataError.ErrorType.SMB_POWER_OFF:
				if (m_smb_power == smb_power_okay) return true;
				break;
			}

			// return true if we have no search criterion at all
			return IsStdCriterionAvailable() == false && IsErrorCriterionAvailable() == false;
		}

		// returns true if data bytes are available, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool Match(ParsedTraceData msg, int pos)
		{
			// With no standard criterion, data messages match only when no error criterion is set
			// either, so "nothing set" matches everything.
			if (IsStdCriterionAvailable() == false)
			{
				return IsErrorCriterionAvailable() == false;
			}

			// check i2c address

			if (MatchAddress(msg) == false)
			{
				return false;
			}

			// check i2c address status

			if (MatchAddressStatus(msg) == false)
			{
				return false;
			}

			// check for available data in TX or RX

			switch(msg.data_direction)
			{
			case ParsedTraceData.DataDirection.DIRECTION_TX:
				if (MatchDataTx(msg) == false)
				{
					return false;
				}

				if (MatchDataLengthTx(msg) == false)
				{
					return false;
				}

				break;

			case ParsedTraceData.DataDirection.DIRECTION_RX:

				if (MatchDataRx(msg) == false)
				{
					return false;
				}

				if (MatchDataLengthRx(msg) == false)
				{
					return false;
				}

				break;
			}

			// check for available data NACK

			if (MatchDataNack(msg) == false)
			{
				return false;
			}

			// check idle time

			if (MatchIdleTime(pos) == false)
			{
				return false;
			}

			// check message time

			if (MatchMsgTime(msg) == false)
			{
				return false;
			}

			// check average bitrate

			if (MatchAverageBitrate(msg) == false)
			{
				return false;
			}

			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool IsCombined(int pos)
		{
			bool stop_cond_okay = true;

			// get indices of first and second message
			int first_index  = pos;
			int second_index = pos + 1;

			// A combined message needs a following entry. The last message can never start one.
			if (second_index > m_msgs.Count-1)
			{
				return false;
			}

			// get first and second message
			ParsedTraceData msg_1 = m_msgs[first_index]  as ParsedTraceData;
			ParsedTraceData msg_2 = m_msgs[second_index] as ParsedTraceData;

			// check if we have two messages
			if (msg_1 != null && msg_2 != null)
			{
				// check if first message is TX
				if (msg_1.data_direction != ParsedTraceData.DataDirection.DIRECTION_TX)
				{
					return false;
				}

				// check if second message is RX
				if (msg_2.data_direction != ParsedTraceData.DataDirection.DIRECTION_RX)
				{
					return false;
				}

				// check if first message does not have an I2C stop condition
				return msg_1.stop_cond != stop_cond_okay;
			}

			return false;
		}

		// returns true if at least on standard search criterion has been defined, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool IsStdCriterionAvailable()
		{
			bool nack_okay = true;

			// check if we have define at least one search criterion
			if (m_addr.Count != 0) return true;
			if (m_addr_status != I2cAddressStatus.I2C_ADDRESS_DONT_CARE) return true;
			if (m_data_length_tx_min != int.MinValue) return true;
			if (m_data_length_tx_max != int.MaxValue) return true;
			if (m_data_length_rx_min != int.MinValue) return true;
			if (m_data_length_rx_max != int.MaxValue) return true;
			if (m_tx_data.Count != 0) return true;
			if (m_tx_dont_care.Count != 0) return true;
			if (m_rx_data.Count != 0) return true;
			if (m_rx_dont_care.Count != 0) return true;
			if (m_nack == nack_okay) return true;
			// The default values in the constructor mean "unset". Setting a bound back to its
			// default is indistinguishable from not setting it.
			if (m_idle_time_min != ulong.MinValue) return true;
			if (m_idle_time_max != ulong.MaxValue) return true;
			if (m_msg_time_min != ulong.MinValue) return true;
			if (m_msg_time_max != ulong.MaxValue) return true;
			if (m_average_bitrate_min > 0.0) return true;
			if (m_average_bitrate_max != double.MaxValue) return true;

			// no criterion has been defined
			return false;
		}

		// returns true if at least on error search criterion has been defined, false otherwise
		[return: MarshalAs(UnmanagedType.U1)]
		private bool IsErrorCriterionAvailable()
		{
			bool okay = true;

			// check if we have define at least one search criterion
			if (m_i2c_protocol_error == okay) return true;
			if (m_smb_power == okay) return true;

			// no criterion has been defined
			return false;
		}

		// backend for search messages, given by a parent object
		private int SearchPrevBackendStd(int start_index, [MarshalAs(UnmanagedType.U1)] bool first_search)
		{
			// set search position

			if (first_search == false)
			{
				// With start_index 0 this becomes -1, and the loop does not run.
				start_index--;
			}

			// do search
			for (int i = start_index; i >= 0; i--)
			{
				ParsedTraceData		msg1 = m_msgs[i] as ParsedTraceData;

				if (msg1 != null)
				{
					if (Match(msg1, i) == true)
					{
						return i;
					}
				}
				else
				{
					ParsedTraceDataError	msg2 = m_msgs[i] as ParsedTraceDataError;

					if (Match(msg2) == true)
					{
						return i;
					}
				}
			}

			// int.MinValue is the "not found" result when searching backwards. The forward search
			// uses int.MaxValue instead.
			return int.MinValue;
		}

		// backend for search messages, given by a parent object
		private int SearchPrevBackendCombined(int start_index, [MarshalAs(UnmanagedType.U1)] bool first_search)
		{
			bool first_search_okay = true;
			int ret;

			// set search position

			if (first_search == first_search_okay)
			{
				// Snaps the start to the first index of its complete message. The -1 form steps to
				// the previous complete message.
				ret = m_msgs.GetCompleteMessageIndex(start_index);
			}
			else
			{
				ret = m_msgs.GetCompleteMessageIndex(start_index, -1);
			}

			// The loop ends on int.MinValue, which is the backward end marker from
			// GetCompleteMessageIndex.
			while (ret != int.MinValue)
			{
				ParsedTraceData		msg1 = m_msgs[ret] as ParsedTraceData;

				if (msg1 != null)
				{
					// search for combined message
					if (IsCombined(ret) == false)
					{
						ret = m_msgs.GetCompleteMessageIndex(ret, -1);
						continue;
					}

					// search for first message
					if (Match(msg1, ret) == false)
					{
						ret = m_msgs.GetCompleteMessageIndex(ret, -1);
						continue;
					}

					// search for second message
					ParsedTraceData		msg_rx = m_msgs[ret+1] as ParsedTraceData;

					// IsCombined guaranteed that ret+1 exists and is parsed data, so msg_rx is not
					// null here. Both halves must satisfy the criteria.
					if (Match(msg_rx, ret+1) == false)
					{
						ret = m_msgs.GetCompleteMessageIndex(ret, -1);
						continue;
					}

					// return to caller
					return ret;
				}
				else
				{
					ParsedTraceDataError msg2 = m_msgs[ret] as ParsedTraceDataError;

					if (Match(msg2) == true)
					{
						return ret;
					}
					else
					{
						ret = m_msgs.GetCompleteMessageIndex(ret, -1);
						continue;
					}
				}
			}

			return int.MinValue;
		}

		// backend for search messages, given by a parent object
		private int SearchNextBackendStd(int start_index, [MarshalAs(UnmanagedType.U1)] bool first_search)
		{
			// set search position

			if (first_search == false)
			{
				start_index++;
			}

			// do search
			for (int i = start_index; i < m_msgs.Count; i++)
			{
				ParsedTraceData msg1 = m_msgs[i] as ParsedTraceData;

				if (msg1 != null)
				{
					if (Match(msg1, i) == true)
					{
						return i;
					}
				}
				else
				{
					ParsedTraceDataError msg2 = m_msgs[i] as ParsedTraceDataError;

					if (Match(msg2) == true)
					{
						return i;
					}
				}
			}

			return int.MaxValue;
		}

		// backend for search messages, given by a parent object
		private int SearchNextBackendCombined(int start_index, [MarshalAs(UnmanagedType.U1)] bool first_search)
		{
			bool first_search_okay = true;
			int ret;

			// set search position

			if (first_search == first_search_okay)
			{
				ret = m_msgs.GetCompleteMessageIndex(start_index);
			}
			else
			{
				ret = m_msgs.GetCompleteMessageIndex(start_index, 1);
			}

			// The forward end marker is int.MaxValue. It must match what GetCompleteMessageIndex
			// returns past the end.
			while (ret != int.MaxValue)
			{
				ParsedTraceData		msg1 = m_msgs[ret] as ParsedTraceData;

				if (msg1 != null)
				{
					// search for combined message
					if (IsCombined(ret) == false)
					{
						ret = m_msgs.GetCompleteMessageIndex(ret, 1);
						continue;
					}

					// search for first message
					if (Match(msg1, ret) == false)
					{
						ret = m_msgs.GetCompleteMessageIndex(ret, 1);
						continue;
					}

					// search for second message
					ParsedTraceData		msg_rx = m_msgs[ret+1] as ParsedTraceData;

					if (Match(msg_rx, ret+1) == false)
					{
						ret = m_msgs.GetCompleteMessageIndex(ret, 1);
						continue;
					}

					// return to caller
					return ret;
				}
				else
				{
					ParsedTraceDataError msg2 = m_msgs[ret] as ParsedTraceDataError;

					if (Match(msg2) == true)
					{
						return ret;
					}
					else
					{
						ret = m_msgs.GetCompleteMessageIndex(ret, 1);
						continue;
					}
				}
			}

			return int.MaxValue;
		}

		// data members

		private ParsedTracerMessageList	m_msgs;
		private HardwareInfo			m_hwinfo;
		private ArrayList				m_addr;
		private I2cAddressStatus		m_addr_status;
		private int						m_data_length_tx_min;
		private int						m_data_length_tx_max;
		private int						m_data_length_rx_min;
		private int						m_data_length_rx_max;
		private ArrayListByte			m_tx_data;
		private ArrayListByte			m_tx_dont_care;
		private ArrayListByte			m_rx_data;
		private ArrayListByte			m_rx_dont_care;
		private bool					m_nack;
		private ulong					m_idle_time_min;
		private ulong					m_idle_time_max;
		private ulong					m_msg_time_min;
		private ulong					m_msg_time_max;
		private double					m_average_bitrate_min;
		private double					m_average_bitrate_max;
		private bool					m_i2c_protocol_error;
		private bool					m_smb_power;
	}
}
