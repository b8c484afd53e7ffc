using System;
using System.Collections;

namespace brabevex.I2cApi.DotNet
{
	/// <summary>
	/// Complete IRD information for a combined tracer message.
	/// </summary>
	public sealed class IrdTraceValueDataContainer
	{
		#region PUBLIC MEMBER VARIABLES =========================================
		/// <summary>
		/// Zero-based index of the combined tracer message, the IRD information was prepared for.
		/// </summary>
		public Int32 combined_msg_index;
		/// <summary>
		/// Timestamp of the start tracer message used for generating this nessage (match may be fuzzy).
		/// <p>Timestamp is 0 in case of a Hardware information event.</p>
		/// <p>Timestamp is UInt64.MaxValue in case of an DLL information event or unknown message.</p>
		/// </summary>
		public UInt64 start_timestamp;
		/// <summary>
		/// Timestamp of the stop tracer message used for generating this nessage.
		/// <p>Timestamp is 0 in case of a Hardware information event.</p>
		/// <p>Timestamp is UInt64.MaxValue in case of an DLL information event or unknown message.</p>
		/// </summary>
		public UInt64 stop_timestamp;
		/// <summary>
		/// List (not ArrayList) with items of the type <see cref="ParsedTraceData"/> or <see cref="ParsedTraceDataError"/>.
		/// </summary>
		public ArrayList parsed_raw_msgs;
		/// <summary>
		/// List (not ArrayList) with items of type <see cref="IrdTraceRegisterData"/> or <see cref="IrdTraceRegisterError"/> - containing
		/// register information.
		/// </summary>
		public ArrayList parsed_registers;
		/// <summary>
		/// List (not ArrayList) with items of type <see cref="IrdTraceValueData"/> or <see cref="IrdTraceValueError"/> - containing
		/// value information.
		/// </summary>
		public ArrayList parsed_values;
		#endregion PUBLIC MEMBER VARIABLES ======================================


		#region CONSTRUCTOR =====================================================
		/// <summary>
		/// Initializes the complete parsed IRD information.
		/// </summary>
		public IrdTraceValueDataContainer()
		{
			// All three lists start empty rather than null, so the formatter loops run zero times
			// for a message with no content.
			parsed_raw_msgs = new ArrayList();
			parsed_registers = new ArrayList();
			parsed_values = new ArrayList();
		}
		#endregion CONSTRUCTOR ==================================================
	}
}
