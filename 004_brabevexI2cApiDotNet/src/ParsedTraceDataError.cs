using System;

namespace brabevex.I2cApi.DotNet
{
	// ==========================================================================
	/// <summary>
	/// Contains a parsed I2C event message.
	/// </summary>
	public sealed class ParsedTraceDataError : ParsedTraceDataBase
	{
		#region TYPE DEFINITIONS ================================================
		/// <summary>
		/// I2C events in the message flow.
		/// </summary>
		public enum ErrorType
		{
			/// <summary>
			/// I2C protocol error detected.
			/// </summary>
			I2C_PROTOCOL_ERROR,
			/// <summary>
			/// System management was reactivated.
			/// </summary>
			SMB_POWER_ON,
			/// <summary>
			/// System management was deactivated.
			/// </summary>
			SMB_POWER_OFF
		}
		#endregion TYPE DEFINITIONS =============================================


		#region PUBLIC MEMBER VARIABLES =========================================
		/// <summary>
		/// Type of Error in the trace.
		/// </summary>
		public ErrorType error_type;
		#endregion PUBLIC MEMBER VARIABLES ======================================


		#region PUBLIC MEMBER FUNCTIONS =========================================
		/// <summary>
		/// Clones the instance.
		/// </summary>		
		/// <returns>Clone.</returns>
		public override Object Clone()
		{
			// This type has no reference fields, so a field-by-field copy is already complete.
			ParsedTraceDataError result = new ParsedTraceDataError();

			result.start_timestamp = this.start_timestamp;
			result.stop_timestamp = this.stop_timestamp;
			result.error_type = this.error_type;

			return(result);
		}
		#endregion PUBLIC MEMBER FUNCTIONS ======================================
	}
}
