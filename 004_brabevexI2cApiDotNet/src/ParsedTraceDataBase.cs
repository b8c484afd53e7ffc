using System;

namespace brabevex.I2cApi.DotNet
{
	/// <summary>
	/// Base clase for RAW information - contains only timestamps.
	/// </summary>
	public abstract class ParsedTraceDataBase : System.ICloneable
	{
		#region PUBLIC MEMBER VARIABLES =========================================
		/// <summary>
		/// Timestamp of the start tracer message.
		/// </summary>
		public UInt64 start_timestamp;
		/// <summary>
		/// Timestamp of the stop tracer message.
		/// </summary>
		public UInt64 stop_timestamp;
		#endregion PUBLIC MEMBER VARIABLES ======================================
		/// <summary>
		/// Clones the instance.
		/// </summary>		
		/// <returns>Clone.</returns>
		public abstract Object Clone();        
	}
}
