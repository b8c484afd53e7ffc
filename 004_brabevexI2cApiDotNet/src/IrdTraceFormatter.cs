using System;
using System.Collections;

namespace brabevex.I2cApi.DotNet
{
	// ==========================================================================
	/// <summary>
	/// Formatter for &amp;I2C Trace that provides IRD information.
	/// </summary>
	public sealed partial class IrdTraceFormatter
	{
		// =======================================================================
		#region TYPE DEFINITIONS ==================================================
		// -----------------------------------------------------------------------
		/// <summary>
		/// Determines the format of the RAW data bytes.
		/// </summary>
		public enum RawDataFormatStyle
		{
			/// <summary>
			/// Data bytes are transferred strictly as numbers. Only display characters (0x20..0x7E) are transferred as characters.
			/// </summary>
			RAW_DATA_FORMAT_ESCAPE = 1,
			/// <summary>
			/// Data bytes are transferred according to their ASCII meaning. Unsuitable characters are replaced with unknown
			/// character (0x20).
			/// </summary>
			RAW_DATA_FORMAT_ASCII = 0
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Base class for RAW messages.
		/// </summary>
		public abstract class RawSubMessageBase
		{
			/// <summary>
			/// Status of the RAW message.
			/// </summary>
			public string status;
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// RAW message transferred to the view component.
		/// </summary>
		public sealed class RawSubMessage : RawSubMessageBase
		{
			/// <summary>
			/// Number of data bytes.
			/// </summary>
			public string data_length;
			/// <summary>
			/// Concatenated string of data bytes.
			/// </summary>
			public string data;
			/// <summary>
			/// Start/Stop condition status.
			/// </summary>
			public string start_stop;
			/// <summary>
			/// Direction of data flow (read/write).
			/// </summary>
			public string direction;
			/// <summary>
			/// Bus speed.
			/// </summary>
			public string speed;
			/// <summary>
			/// I2C address (truncated).
			/// </summary>
			public string i2c_addr;
			/// <summary>
			/// I2C address type (7/8-bit).
			/// </summary>
			public string i2c_addr_type;
			/// <summary>
			/// Alias of I2C address (if available).
			/// </summary>
			public string i2c_addr_alias;
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// RAW error message transferred to the view component.
		/// </summary>
		public sealed class RawSubMessageError : RawSubMessageBase
		{
			/// <summary>
			/// Description of the error.
			/// </summary>
			public string error_description;
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Base class for register messages.
		/// </summary>
		public abstract class RegisterMessageBase
		{
			/// <summary>
			/// I2C address (truncated).
			/// </summary>
			public string i2c_addr;
			/// <summary>
			/// I2C address type (7/8-bit).
			/// </summary>
			public string i2c_addr_type;
			/// <summary>
			/// Alias of I2C address (if available).
			/// </summary>
			public string i2c_addr_alias;
			/// <summary>
			/// Status of the register data packet.
			/// </summary>
			public string status;
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Register message transferred to the view component.
		/// </summary>
		public sealed class RegisterMessage : RegisterMessageBase
		{
			/// <summary>
			/// Status of the PEC check.
			/// </summary>
			public string pec_status;
			/// <summary>
			/// Direction of data flow (read/write).
			/// </summary>
			public string direction;
			/// <summary>
			/// Value of the register's address.
			/// </summary>
			public string reg_value;
			/// <summary>
			/// Name of the register (from IRD).
			/// </summary>
			public string reg_name;
			/// <summary>
			/// Register value (concatenated bytes).
			/// </summary>
			public string value;
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Register error message transferred to the view component.
		/// </summary>
		public sealed class RegisterMessageError : RegisterMessageBase
		{
			/// <summary>
			/// Description of the error.
			/// </summary>
			public string error_description;
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Base class for value messages.
		/// </summary>
		public abstract class ValueMessageBase
		{
			/// <summary>
			/// I2C address (truncated).
			/// </summary>
			public string i2c_addr;
			/// <summary>
			/// I2C address type (7/8-bit).
			/// </summary>
			public string i2c_addr_type;
			/// <summary>
			/// Alias of I2C address (if available).
			/// </summary>
			public string i2c_addr_alias;
			/// <summary>
			/// Status of the value data packet.
			/// </summary>
			public string status;
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Value message transferred to the view component.
		/// </summary>
		public sealed class ValueMessage : ValueMessageBase
		{
			/// <summary>
			/// Direction of data flow (read/write).
			/// </summary>
			public string direction;
			/// <summary>
			/// Name of the value.
			/// </summary>
			public string name;
			/// <summary>
			/// Value of the value.
			/// </summary>
			public string value;
			/// <summary>
			/// Status of the value ("Out of Range" or empty).
			/// </summary>
			public string out_of_range;
			/// <summary>
			/// Collection of register indices in the main register list.
			/// </summary>
			public ArrayList registers;
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Value error message transferred to the view component.
		/// </summary>
		public sealed class ValueMessageError : ValueMessageBase
		{
			/// <summary>
			/// Description of the error.
			/// </summary>
			public string error_description;
		}
		// -----------------------------------------------------------------------
		private sealed class Message
		{
			/// <summary>
			/// Each field stays null until first requested, so a cached entry fills in lazily and
			/// only the parts the view asks for are ever formatted.
			/// </summary>
			public string m_msg_time;
			public string m_to_prev_msg_time;
			public ArrayList m_raw_msg;
			public ArrayList m_register_msg;
			public ArrayList m_value_msg;
		}
		#endregion TYPE DEFINITIONS ===============================================

		// =======================================================================
		#region MEMBER VARIABLES ==================================================
		private IrdTraceValueList m_msgs;
		/// <summary>
		/// Supplies the timestamp timebase used to turn tick differences into readable times.
		/// </summary>
		private HardwareInfo m_hwinfo;
		private IrdMap m_ird_map;

		/// <summary>
		/// Keyed by the start reference of a combined message, not by the display index, so entries
		/// survive index shifts as the trace grows.
		/// </summary>
		private Cache m_cache;

		// I2C address representation; default: 7bit addresses in HEX
		private bool m_i2c_addr_8bit;
		private bool m_i2c_addr_hex;

		/// <summary>
		/// Read once here; the formatter and the value list must index the same reference list, or
		/// cache keys would disagree.
		/// </summary>
		private TracerMessageList.StartReferencesList m_comb_start_references;

		private RawDataFormatStyle m_raw_data_format;
		#endregion MEMBER VARIABLES ===============================================

		// =======================================================================
		#region CONSTRUCTOR =======================================================
		/// <summary>
		/// Initializes the formatter for a given trace buffer.
		/// </summary>
		/// <param name="msgs">Trace buffer.</param>
		/// <param name="hwinfo">Hardware information object.</param>
		/// <param name="ird_map">Pointer to IRD information manager.</param>
		/// <param name="cache_size">Size of the cache in the formatter.</param>
		public IrdTraceFormatter(IrdTraceValueList msgs, HardwareInfo hwinfo, IrdMap ird_map, int cache_size)
		{
			// The value list keeps its own cache keyed the same way; this cache holds only
			// formatted strings built on top of it.
			m_msgs = msgs;
			m_hwinfo = hwinfo;
			m_ird_map = ird_map;
			m_cache = new Cache();
			m_cache.Limit = cache_size;

			// Defaults of 7-bit and hex match the property documentation; changing them here
			// without clearing the cache is fine only because the cache is still empty.
			m_i2c_addr_8bit = false;
			m_i2c_addr_hex = true;

			m_raw_data_format = RawDataFormatStyle.RAW_DATA_FORMAT_ASCII;

			// Assumes msgs and its parsed and tracer lists are non-null at construction; a null
			// anywhere throws here.
			m_comb_start_references = m_msgs.GetParsedTracerMessageList().GetTracerMessageList().CombinedStartReferences;

			// Register cache clearing to IRD mapping change event
			m_ird_map.OnMappingChanged += new IrdMap.EventHandler(IrdMapChangedHandler);
		}
		#endregion CONSTRUCTOR ====================================================

		// =======================================================================
		#region PUBLIC MEMBER FUNCTIONS ===========================================
		/// <summary>
		/// Increments MutexCounter in the trace buffer.
		/// </summary>
		/// <seealso cref="MutexExit()"/>
		public void MutexEnter()
		{
			m_msgs.MutexEnter();
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Decrements MutexCounter in the trace buffer.
		/// </summary>
		/// <seealso cref="MutexEnter()"/>
		public void MutexExit()
		{
			m_msgs.MutexExit();
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Determines on how I2C addresses are converted (7-bit or 8-bit).
		/// <p />As the trace does not contain the direction bit on addressing I2C bus target protoocls,
		/// the direction bit has to be guessed on trace parsing level (TracerMessageList).
		/// This information is not known to the formatter, as it has to finish quickly.</p>
		/// <p />Default style is 7-bit.</p>
		/// <p />If the style changes, the cache is cleared.</p>
		/// </summary>
		public bool I2cAddressesAs8Bit
		{
			set
			{
				if (value != m_i2c_addr_8bit)
				{
					m_i2c_addr_8bit = value;
					// Cached strings embed the old address style, so every entry must be dropped
					// rather than patched.
					m_cache.Clear();
				}
			}
			get
			{
				return(m_i2c_addr_8bit);
			}
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Determines whether I2C addresses are converted into HEX or DEC. Default style is HEX.
		/// </summary>
		public bool I2cAddressesAsHex
		{
			set
			{
				if (value != m_i2c_addr_hex)
				{
					m_i2c_addr_hex = value;
					// Same reason as for the 8-bit flag: cached address strings carry the old
					// radix.
					m_cache.Clear();
				}
			}
			get
			{
				return(m_i2c_addr_hex);
			}
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Determines whether the RAW data is transferred as ASCII or escaped numbers. If the style is changed,
		/// the cache is cleared. Default style is ASCII.
		/// </summary>
		public RawDataFormatStyle RawDataFormat
		{
			set
			{
				if (value != m_raw_data_format)
				{
					m_raw_data_format = value;
					// Cached raw data strings were built with the old style and would otherwise
					// stay visible.
					m_cache.Clear();
				}
			}
			get
			{
				return(m_raw_data_format);
			}
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Converts the absolute time in seconds with a given offset in starting timestamp units.
		/// </summary>
		/// <param name="index">Index of parse trace tracer message or &amp;i2c message to show.</param>
		/// <param name="abs_time_offset">Bias in timestamp units from starting tracer message..</param>
		/// <returns>Seconds to show.</returns>
		public string GetAbsTime(Int32 index, UInt64 abs_time_offset)
		{
			IrdTraceValueDataContainer msg;
			msg = m_msgs.GetItem(index);
			// Offset comes first, so the result is the message start minus the offset; the empty
			// string is returned when either side is UInt64.MaxValue.
			return(TimestampDiff2String(abs_time_offset, msg.start_timestamp));
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Converts the message time of a parse trace tracer message or an &amp;i2c message into a string
		/// representation.
		/// </summary>
		/// <param name="index">Index of parse trace tracer message or &amp;i2c message to show.</param>
		/// <returns>Message time in human readable format.</returns>
		public string GetMsgTime(Int32 index)
		{
			Message msg = GetMessageFromCache(index);
			// A null field means not yet formatted; an empty string is a valid cached result and
			// is not recomputed.
			if (msg.m_msg_time == null) msg.m_msg_time = GetMsgTimeBackend(index);
			return (msg.m_msg_time);
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Converts the time to the previous parse trace tracer message or an &amp;i2c message into a string
		/// representation.
		/// </summary>
		/// <param name="index">Index of parse trace tracer message or &amp;i2c message to show.</param>
		/// <returns>Time to previous message in human readable format.</returns>
		public string GetToPrevMsgTime(Int32 index)
		{
			Message msg = GetMessageFromCache(index);
			if (msg.m_to_prev_msg_time == null) msg.m_to_prev_msg_time = GetToPrevMsgTimeBackend(index);
			return(msg.m_to_prev_msg_time);
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Converts a parse trace message or an &amp;i2c message into a generic array. Each element of the resulting
		/// array contains raw message data (if not applicable, there is a zero element in the list).
		/// <p />The content of the <see cref="RawSubMessageBase"/> objects can differ depending on the message type
		/// and error state.</p>
		/// </summary>
		/// <param name="index">Index of parse trace tracer message or &amp;i2c message to show.</param>
		/// <returns>ArrayList of <see cref="RawSubMessageBase"/> objects containing the RAW data.</returns>
		/// <seealso cref="RawSubMessage"/>
		public ArrayList GetRawMsg(Int32 index)
		{
			Message msg = GetMessageFromCache(index);
			if (msg.m_raw_msg == null) msg.m_raw_msg = GetRawMsgBackend(index);
			return(msg.m_raw_msg);
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Converts a parse trace tracer message or an &amp;i2c message into a generic array. Each element of the
		/// resulting array contains register data (for SMBus or I2C mode without SMBus).
		/// </summary>
		/// <param name="index">Index of parse trace tracer message or &amp;i2c message to show.</param>
		/// <returns>ArrayList of <see cref="RegisterMessageBase"/> objects containing the register data.</returns>
		/// <seealso cref="RegisterMessageBase"/>
		public ArrayList GetRegisterMsg(Int32 index)
		{
			Message msg = GetMessageFromCache(index);
			if (msg.m_register_msg == null) msg.m_register_msg = GetRegisterMsgBackend(index);
			return(msg.m_register_msg);
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Converts a parse trace tracer message or an &amp;i2c message into a generic array. Each element of the resulting
		/// array contains value data.
		/// </summary>
		/// <param name="index">Index of parse trace tracer message or &amp;i2c message to show.</param>
		/// <returns>ArrayList of <see cref="ValueMessageBase" /> structures containing the value data.</returns>
		public ArrayList GetValueMsg(Int32 index)
		{
			Message msg = GetMessageFromCache(index);
			if (msg.m_value_msg == null) msg.m_value_msg = GetValueMsgBackend(index);
			return(msg.m_value_msg);
		}
		#endregion PUBLIC MEMBER FUNCTIONS ========================================


		// =======================================================================
		#region PRIVATE MEMBER FUNCTIONS ==========================================
		private void IrdMapChangedHandler()
		{
			// Mapping changes alter aliases and decoded names, so all formatted output becomes
			// stale.
			m_cache.Clear();
		}
		// -----------------------------------------------------------------------
		private Message GetMessageFromCache(Int32 index)
		{
			Message result;
			// Throws if index is outside the reference list; callers must stay within its Count.
			int start_ref = m_comb_start_references[index];
			result = m_cache.GetItem(start_ref) as Message;
			if (result == null)
			{
				result = new Message();
				// The last combined message may still be growing, so it gets a fresh uncached
				// Message on every call and is reformatted each time.
				if ((index+1) < m_comb_start_references.Count)
				{
					m_cache.Add(start_ref, result);	// only for complete messages
				}
			}
			return (result);
		}
		// -----------------------------------------------------------------------
		private string TimestampDiff2String(UInt64 ts_1, UInt64 ts_2)
		{
			UInt64 diff;

			// UInt64.MaxValue marks DLL information events or unknown messages with no real time,
			// so no difference is shown.
			if (ts_1 == ulong.MaxValue) return ("");
			if (ts_2 == ulong.MaxValue) return ("");
			// Unsigned subtraction: if ts_2 is earlier than ts_1 the result wraps to a huge value
			// instead of going negative.
			diff = ts_2 - ts_1;

			ParsedTimestamp result = new ParsedTimestamp(diff, m_hwinfo.timestamp_timebase);
			return(result.ToString());
		}
		// -----------------------------------------------------------------------
		private string GetMsgTimeBackend(Int32 index)
		{
			IrdTraceValueDataContainer msg;
			msg = m_msgs.GetItem(index);

			return(TimestampDiff2String(msg.start_timestamp, msg.stop_timestamp));
		}
		// -----------------------------------------------------------------------
		private string GetToPrevMsgTimeBackend(Int32 index)
		{
			// The first message has no predecessor, so no gap is shown.
			if (index < 1)
				return ("");
			else
			{
				IrdTraceValueDataContainer prev_msg;
				IrdTraceValueDataContainer curr_msg;

				prev_msg = m_msgs.GetItem(index-1);
				curr_msg = m_msgs.GetItem(index);

				// These checks repeat those in TimestampDiff2String; either alone yields the same
				// empty result.
				if ((curr_msg.start_timestamp == ulong.MaxValue) || (prev_msg.stop_timestamp == ulong.MaxValue))
					return ("");
				else
					return (TimestampDiff2String(prev_msg.stop_timestamp, curr_msg.start_timestamp));
			}
		}
		// -----------------------------------------------------------------------
		private string GetDataOfRawSubMsg_AsciiStyle(ParsedTraceData sub_msg)
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();

			// Display characters (0x20..0x7E) stand for themselves; every other byte becomes the
			// unknown character 0x20, e.g. 0x41 0x0A 0x42 gives "A B".
			for (int i=0; i<sub_msg.data.Count; i++)
			{
				byte data = sub_msg.data[i];
				if ((data >= 0x20) && (data <= 0x7E))
					result.Append((char)data);
				else
					result.Append(' ');
			}
			return(result.ToString());
		}
		// -----------------------------------------------------------------------
		private string GetDataOfRawSubMsg_EscapeStyle(ParsedTraceData sub_msg)
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();

			// Display characters stand for themselves, every other byte is escaped as its number,
			// e.g. 0x41 0x0A 0x42 gives "A\x0AB"; the backslash itself is escaped as "\\".
			for (int i=0; i<sub_msg.data.Count; i++)
			{
				byte data = sub_msg.data[i];
				if (data == 0x5C)
					result.Append("\\\\");
				else if ((data >= 0x20) && (data <= 0x7E))
					result.Append((char)data);
				else
					result.Append("\\x" + data.ToString("X2"));
			}
			return(result.ToString());
		}
		// -----------------------------------------------------------------------
		private void GetI2cAddressOfRawSubMsg(ParsedTraceData sub_msg, RawSubMessage result)
		{
			const bool true_value = true;

			result.i2c_addr = "";
			result.i2c_addr_type = "";
			result.i2c_addr_alias = "";

			// A part without an address (e.g. a HS master code) leaves every field empty.
			if (sub_msg.i2c_address_status == ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE)
				return;

			UInt32 i2c_addr = sub_msg.i2c_address.Address;
			if (sub_msg.i2c_address.IsTenBitAddress == false)
			{
				if (m_i2c_addr_8bit == true_value)
				{
					// Unlike register and value messages, a raw part knows its R/W bit, e.g. a read
					// from 0x50 shows as 0xA1.
					i2c_addr = i2c_addr<<1;
					if (sub_msg.data_direction == ParsedTraceData.DataDirection.DIRECTION_RX)
						i2c_addr = i2c_addr | 0x01;
					result.i2c_addr_type = "8";
				}
				else
				{
					result.i2c_addr_type = "7";
				}
				if (m_i2c_addr_hex == true_value)
				{
					result.i2c_addr = "0x"+i2c_addr.ToString("X2");
				}
				else
				{
					result.i2c_addr = i2c_addr.ToString("D3");
				}
			}
			else
			{
				if (m_i2c_addr_hex == true_value)
				{
					result.i2c_addr = "0x"+i2c_addr.ToString("X3");
				}
				else
				{
					result.i2c_addr = i2c_addr.ToString("D4");
				}
				result.i2c_addr_type = "10";
			}

			if (m_ird_map.Contains(sub_msg.i2c_address) == true_value)
			{
				result.i2c_addr_alias = m_ird_map.GetAlias(sub_msg.i2c_address);
			}
		}
		// -----------------------------------------------------------------------
		private ValueMessage GetValueMsgBackend(IrdTraceValueData data)
		{
			ValueMessage result = new ValueMessage();

			GetI2cAddressOfValueMsg(data, result);

			result.status = "OK";

			switch (data.direction)
			{
				case IrdTraceValueData.Direction.DIRECTION_TX:
				{
					result.direction = "TX";
					break;
				}
				case IrdTraceValueData.Direction.DIRECTION_RX:
				{
					result.direction = "RX";
					break;
				}
			}

			result.name = data.name;

			// The unit follows the value after a space, e.g. "-2 C".
			if (data.unit.Length > 0)
				result.value = data.value_complete + " " + data.unit;
			else
				result.value = data.value_complete;

			if (data.value_out_of_range)
				result.out_of_range = "Out of Range";
			else
				result.out_of_range = "";

			result.registers = data.registers;

			return(result);
		}
		// -----------------------------------------------------------------------
		private string GetDataOfRawSubMsg(ParsedTraceData sub_msg)
		{
			switch (m_raw_data_format)
			{
				case RawDataFormatStyle.RAW_DATA_FORMAT_ASCII:
					return (GetDataOfRawSubMsg_AsciiStyle(sub_msg));
				default:
					// Any value other than ASCII, including undefined enum values, falls back to
					// the escape style.
					return (GetDataOfRawSubMsg_EscapeStyle(sub_msg));
			}
		}
		// -----------------------------------------------------------------------
		private RawSubMessageError GetRawSubMsgBackend(ParsedTraceDataError sub_msg)
		{
			RawSubMessageError result = new RawSubMessageError();

			switch (sub_msg.error_type)
			{
				case ParsedTraceDataError.ErrorType.I2C_PROTOCOL_ERROR:
				{
					result.status = "ERR";
					result.error_description = "I2C Protocol Error";
					break;
				}
				case ParsedTraceDataError.ErrorType.SMB_POWER_ON:
				{
					// Power events are informational, so they get a description but no error
					// status.
					result.status = "";
					result.error_description = "SMB Power On";
					break;
				}
				case ParsedTraceDataError.ErrorType.SMB_POWER_OFF:
				{
					result.status = "";
					result.error_description = "SMB Power Off";
					break;
				}
				default:
				{
					result.status = "ERR";
					result.error_description = "Unknown";
					break;
				}
			}
			return(result);
		}
		// -----------------------------------------------------------------------
		private RawSubMessage GetRawSubMsgBackend(ParsedTraceData sub_msg)
		{
			RawSubMessage result = new RawSubMessage();

			// status computation
			switch (sub_msg.i2c_address_status)
			{
				case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE:
				{
					// Without a confirmed address there is nothing to acknowledge, so status stays
					// empty.
					result.status = "";							  // address not known
					break;
				}
				case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NO_CONFIRMATION:
				{
					result.status = "";							  // sporadic I2C->RAW connect
					break;
				}
				case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK:
				case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK_10BIT:
				{
					result.status = "ADDR";						// complete address NACKed
					break;
				}
				case ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK:
				{
					// Any entry in nack_pos means at least one data byte was refused even though
					// the address was accepted.
					if (sub_msg.nack_pos.Count == 0)
						result.status = "OK";						 // completely acknowledged
					else
						result.status = "NACK";					   // partially acknowledged
					break;
				}
			}

			// direction
			switch(sub_msg.data_direction)
			{
				// The default branch covers DIRECTION_UNKNOWN; its position before the other cases
				// does not change the result.
				default:
				{
					result.direction = "";
					break;
				}
				case ParsedTraceData.DataDirection.DIRECTION_RX:
				{
					result.direction = "RX";
					break;
				}
				case ParsedTraceData.DataDirection.DIRECTION_TX:
				{
					result.direction = "TX";
					break;
				}
			}

			// START/STOP
			if (sub_msg.start_cond)
			{
				// The two-character forms keep S and P in fixed columns, e.g. "S " and " P"; with
				// neither condition the string is empty, not two spaces.
				if (sub_msg.stop_cond)
					result.start_stop = "SP";
				else
					result.start_stop = "S ";
			}
			else
			{
				if (sub_msg.stop_cond)
					result.start_stop = " P";
				else
					result.start_stop = "";
			}

			// speed displayed
			switch (sub_msg.speed)
			{
				case ParsedTraceData.BusSpeed.FULL_SPEED:
				{
					// FULL_SPEED is shown as "LS", matching the enum's own description of it as
					// the low speed.
					result.speed = "LS"; break;
				}
				case ParsedTraceData.BusSpeed.HIGH_SPEED:
				{
					result.speed = "HS"; break;
				}
				default:
				{
					result.speed = ""; break;
				}
			}

			result.data_length = Convert.ToString(sub_msg.data.Count);

			result.data = GetDataOfRawSubMsg(sub_msg);

			GetI2cAddressOfRawSubMsg(sub_msg, result);

			return(result);
		}
		// -----------------------------------------------------------------------
		private ArrayList GetRawMsgBackend(Int32 index)
		{
			IrdTraceValueDataContainer msg;
			ArrayList result = new ArrayList();

			msg = m_msgs.GetItem(index);

			for (int i=0; i<msg.parsed_raw_msgs.Count; i++)
			{
				ParsedTraceData temp_s = msg.parsed_raw_msgs[i] as ParsedTraceData;
				if (temp_s != null)
					result.Add(GetRawSubMsgBackend(temp_s));
				else
				{
					// Any item that is not ParsedTraceData is treated as ParsedTraceDataError; an
					// item of another type is passed as null and fails inside the error formatter.
					ParsedTraceDataError temp_e = msg.parsed_raw_msgs[i] as ParsedTraceDataError;
					result.Add(GetRawSubMsgBackend(temp_e));
				}
			}
			return(result);
		}
		// -----------------------------------------------------------------------
		private void GetI2cAddressOfRegisterMsg(IrdTraceRegisterDataBase msg, RegisterMessageBase result)
		{
			// Explicit comparisons against this constant are equivalent to testing the flags
			// directly.
			const bool true_value = true;

			result.i2c_addr = "";
			result.i2c_addr_type = "";
			result.i2c_addr_alias = "";

			if (msg.i2c_address != null)
			{
				UInt32 i2c_addr = msg.i2c_address.Address;
				if (msg.i2c_address.IsTenBitAddress == false)
				{
					if (m_i2c_addr_8bit == true_value)
					{
						// The 8-bit view shifts in a zero direction bit, e.g. 7-bit 0x50 shows as
						// 0xA0; the trace carries no real direction bit.
						i2c_addr = i2c_addr<<1;
						result.i2c_addr_type = "8";
					}
					else
					{
						result.i2c_addr_type = "7";
					}
					if (m_i2c_addr_hex == true_value)
					{
						result.i2c_addr = "0x"+i2c_addr.ToString("X2");
					}
					else
					{
						// Fixed widths keep columns aligned: 7-bit 80 shows as "080", and 10-bit
						// addresses use X3 or D4 because they run up to 0x3FF or 1023.
						result.i2c_addr = i2c_addr.ToString("D3");
					}
				}
				else
				{
					// Ten-bit addresses are never shifted; the 8-bit setting applies only to 7-bit
					// addresses.
					if (m_i2c_addr_hex == true_value)
					{
						result.i2c_addr = "0x"+i2c_addr.ToString("X3");
					}
					else
					{
						result.i2c_addr = i2c_addr.ToString("D4");
					}
					result.i2c_addr_type = "10";
				}

				if (m_ird_map.Contains(msg.i2c_address) == true_value)
				{
					result.i2c_addr_alias = m_ird_map.GetAlias(msg.i2c_address);
				}
				else
				{
					result.i2c_addr_alias = "";
				}
			}
		}
		// -----------------------------------------------------------------------
		private void GetI2cAddressOfValueMsg(IrdTraceValueDataBase msg, ValueMessageBase result)
		{
			// Duplicates the register variant field for field because the register and value base
			// classes share no common type.
			const bool true_value = true;

			result.i2c_addr = "";
			result.i2c_addr_type = "";
			result.i2c_addr_alias = "";

			if (msg.i2c_address != null)
			{
				UInt32 i2c_addr = msg.i2c_address.Address;
				if (msg.i2c_address.IsTenBitAddress == false)
				{
					if (m_i2c_addr_8bit == true_value)
					{
						i2c_addr = i2c_addr<<1;
						result.i2c_addr_type = "8";
					}
					else
					{
						result.i2c_addr_type = "7";
					}
					if (m_i2c_addr_hex == true_value)
					{
						result.i2c_addr = "0x"+i2c_addr.ToString("X2");
					}
					else
					{
						result.i2c_addr = i2c_addr.ToString("D3");
					}
				}
				else
				{
					if (m_i2c_addr_hex == true_value)
					{
						result.i2c_addr = "0x"+i2c_addr.ToString("X3");
					}
					else
					{
						result.i2c_addr = i2c_addr.ToString("D4");
					}
					result.i2c_addr_type = "10";
				}

				if (m_ird_map.Contains(msg.i2c_address) == true_value)
				{
					result.i2c_addr_alias = m_ird_map.GetAlias(msg.i2c_address);
				}
				else
				{
					result.i2c_addr_alias = "";
				}
			}
		}
		// -----------------------------------------------------------------------
		private ArrayList GetRegisterMsgBackend(Int32 index)
		{
			IrdTraceValueDataContainer msg;
			ArrayList result = new ArrayList();

			msg = m_msgs.GetItem(index);

			for (int i=0; i<msg.parsed_registers.Count; i++)
			{
				// Items of neither expected type are skipped silently, unlike the raw list, which
				// passes them on.
				IrdTraceRegisterData temp_d = msg.parsed_registers[i] as IrdTraceRegisterData;
				if (temp_d != null)
					result.Add(GetRegisterMsgBackend(temp_d));
				else
				{
					IrdTraceRegisterError temp_e = msg.parsed_registers[i] as IrdTraceRegisterError;
					if (temp_e != null)
						result.Add(GetRegisterMsgBackend(temp_e));
				}
			}
			return(result);
		}
		// -----------------------------------------------------------------------
		private RegisterMessageError GetRegisterMsgBackend(IrdTraceRegisterError msg)
		{
			RegisterMessageError result = new RegisterMessageError();

			GetI2cAddressOfRegisterMsg(msg, result);

			switch(msg.error)
			{
				case IrdTraceRegisterError.Error.ERROR_I2C_PROTOCOL:
				{
					result.status = "ERR";
					result.error_description = "I2C Protocol Error";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_SMB_POWER_ON:
				{
					result.status = "";
					result.error_description = "SMB Power On";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_SMB_POWER_OFF:
				{
					result.status = "";
					result.error_description = "SMB Power Off";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_MSG_INCOMPLETE:
				{
					result.status = "ERR";
					result.error_description = "Message Incomplete";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_I2C_ADDRESS:
				{
					result.status = "ERR";
					result.error_description = "I2C Adddress: NACK";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_IRD_DESCRIPTION_NA:
				{
					result.status = "";
					result.error_description = "Unknown IC";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_SUB_ADDR_INCOMPLETE:
				{
					result.status = "ERR";
					result.error_description = "Register Pointer: Incomplete";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_SUB_ADDR_NACK:
				{
					result.status = "ERR";
					result.error_description = "Register Pointer: NACK";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_SUB_ADDR_UNKNOWN:
				{
					result.status = "ERR";
					result.error_description = "Register Pointer: Unknown";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_SUB_ADDR_INVALID:
				{
					result.status = "ERR";
					result.error_description = "Register Pointer: Invalid";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_DATA_INCOMPLETE:
				{
					result.status = "ERR";
					result.error_description = "Register Data: Incomplete";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_SMB_INVALID:
				{
					result.status = "ERR";
					result.error_description = "Invalid SMBus Transfer";
					break;
				}
				case IrdTraceRegisterError.Error.ERROR_ADDITIONAL_DATA:
				{
					result.status = "ERR";
					result.error_description = "Additional Data Available";
					break;
				}
				default:
				{
					result.status = "ERR";
					result.error_description = "Unknown";
					break;
				}
			}
			return(result);
		}
		// -----------------------------------------------------------------------
		private RegisterMessage GetRegisterMsgBackend(IrdTraceRegisterData msg)
		{
			const bool true_value = true;

			RegisterMessage result = new RegisterMessage();

			GetI2cAddressOfRegisterMsg(msg, result);

			// status
			if (msg.data_ok == true_value)
				result.status = "OK";
			else
				result.status = "NACK";

			// pec-status
			switch (msg.pec)
			{
				case IrdTraceRegisterData.Pec.PEC_NA:
				{
					result.pec_status = "";
					break;
				}
				case IrdTraceRegisterData.Pec.PEC_NACK:
				{
					result.pec_status = "NACK";
					break;
				}
				case IrdTraceRegisterData.Pec.PEC_CHECKSUM_ERROR:
				{
					result.pec_status = "ERR";
					break;
				}
				case IrdTraceRegisterData.Pec.PEC_OK:
				{
					result.pec_status = "OK";
					break;
				}
			}

			// direction
			switch (msg.direction)
			{
				case IrdTraceRegisterData.Direction.DIRECTION_TX:
				{
					result.direction = "TX";
					break;
				}
				case IrdTraceRegisterData.Direction.DIRECTION_RX:
				{
					result.direction = "RX";
					break;
				}
			}

			// address value
			result.reg_value = "0x" + msg.reg.ToString("X2");

			// register name
			result.reg_name = msg.reg_ird.name;

			// data value
			System.Text.StringBuilder temp_data = new System.Text.StringBuilder();
			// Bytes are space-separated with no trailing space, e.g. 0x12 and 0xAB give "12 AB".
			for (int i=0; i<msg.data.Count; i++)
			{
				byte temp_byte = (byte)msg.data[i];
				temp_data.Append(temp_byte.ToString("X2"));
				int j = i+1;
				if (j < msg.data.Count) temp_data.Append(" ");
			}
			result.value = temp_data.ToString();

			return(result);
		}
		// -----------------------------------------------------------------------
		private ArrayList GetValueMsgBackend(Int32 index)
		{
			IrdTraceValueDataContainer msg;
			ArrayList result = new ArrayList();

			msg = m_msgs.GetItem(index);

			for (int i=0; i<msg.parsed_values.Count; i++)
			{
				IrdTraceValueData temp_d = msg.parsed_values[i] as IrdTraceValueData;
				if (temp_d != null)
					result.Add(GetValueMsgBackend(temp_d));
				else
				{
					IrdTraceValueError temp_e = msg.parsed_values[i] as IrdTraceValueError;
					if (temp_e != null)
						result.Add(GetValueMsgBackend(temp_e));
				}
			}
			return(result);
		}
		// -----------------------------------------------------------------------
		private ValueMessageError GetValueMsgBackend(IrdTraceValueError msg)
		{
			ValueMessageError result = new ValueMessageError();

			GetI2cAddressOfValueMsg(msg, result);

			switch(msg.type)
			{
				case IrdTraceValueError.Type.TYPE_REGISTER:
				{
					// Reuses the register error texts by wrapping the code in a temporary register
					// error with no address; the address fields were already filled from msg
					// above.
					RegisterMessageError reg_err = GetRegisterMsgBackend(new IrdTraceRegisterError(msg.error_register, null));
					result.error_description = reg_err.error_description;
					result.status = reg_err.status;
					break;
				}
				case IrdTraceValueError.Type.TYPE_VALUE:
				{
					switch (msg.error_value)
					{
						case IrdTraceValueError.Error.ERROR_VALUE_INCOMPLETE:
						{
							result.error_description = "Value Incomplete";
							break;
						}
						default:
						{
							result.error_description = "Unknown Error";
							break;
						}
					}

					// Set after the inner switch so every value error, including unknown codes, is
					// marked ERR.
					result.status = "ERR";
					break;
				}
				default:
				{
					result.error_description = "Unknown Error";
					result.status = "ERR";
					break;
				}
			}
			return(result);
		}
		#endregion PRIVATE MEMBER FUNCTIONS =======================================
	}
}
