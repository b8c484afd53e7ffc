using System;

namespace brabevex.I2cApi.DotNet
{
	// ==========================================================================
	/// <summary>
	/// Value error information.
	/// </summary>
	public sealed class IrdTraceValueError : IrdTraceValueDataBase
	{
		#region TYPE DEFINITIONS ================================================
		/// <summary>
		/// Value error type
		/// </summary>
		public enum Error
		{
			/// <summary>
			/// Not all register messages are contributing to a complete value. Register list is still
			/// available for this value, if all messages are complete and not erroneous.
			/// </summary>
			ERROR_VALUE_INCOMPLETE
		}
		// ---------------------------------------------------------------------
		/// <summary>
		/// Determines the type of the value error (from register messages or value IRD definition).
		/// </summary>
		public enum Type
		{
			/// <summary>
			/// Error in value information.
			/// </summary>
			TYPE_VALUE = 1,
			/// <summary>
			/// Error in register information.
			/// </summary>
			TYPE_REGISTER = 0
		}
		#endregion TYPE DEFINITIONS =============================================


		#region PUBLIC MEMBER VARIABLES =========================================
		/// <summary>
		/// Register error content.
		/// </summary>
		public IrdTraceRegisterError.Error error_register;
		/// <summary>
		/// Value error content.
		/// </summary>
		public Error error_value;
		/// <summary>
		/// Type of the value error.
		/// </summary>
		public Type type;
		#endregion PUBLIC MEMBER VARIABLES ======================================


		#region CONSTRUCTORS ====================================================
		/// <summary>
		/// Constructor for type-safe value error.
		/// </summary>
		/// <param name="error">Value error code.</param>
		/// <param name="i2c_addr">I2C address of the IC; might be <c>null</c>.</param>
		public IrdTraceValueError(Error error, I2cAddress i2c_addr)
			:
			base(i2c_addr)
		{
			error_value = error;
			// The constructor sets type, and the formatter reads only error_value or
			// error_register, depending on that type.
			type = Type.TYPE_VALUE;
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Constructor for type-safe register error.
		/// </summary>
		/// <param name="error">Register error code.</param>
		/// <param name="i2c_addr">I2C address of the IC; might be <c>null</c>.</param>
		public IrdTraceValueError(IrdTraceRegisterError.Error error, I2cAddress i2c_addr)
			:
			base(i2c_addr)
		{
			error_register = error;
			// error_value keeps its default here, which is ERROR_VALUE_INCOMPLETE, so it is
			// meaningful only when type is TYPE_VALUE.
			type = Type.TYPE_REGISTER;
		}
		#endregion CONSTRUCTORS =================================================
	}
}
