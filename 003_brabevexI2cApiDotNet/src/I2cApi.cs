namespace brabevex.I2cApi.DotNet
{
	#region Trace DLL for I2C
	/// <summary>
	/// Error result for a traced register access; error names which step of decoding the trace
	/// failed.
	/// </summary>
	public sealed class IrdTraceRegisterError : IrdTraceRegisterDataBase
	{
		public enum Error
		{
			ERROR_I2C_PROTOCOL = 0,
			ERROR_SMB_POWER_ON,
			ERROR_SMB_POWER_OFF,
			ERROR_MSG_INCOMPLETE,
			ERROR_I2C_ADDRESS,
			ERROR_IRD_DESCRIPTION_NA,
			ERROR_SUB_ADDR_INCOMPLETE,
			ERROR_SUB_ADDR_NACK,
			ERROR_SUB_ADDR_UNKNOWN,
			ERROR_SUB_ADDR_INVALID,
			ERROR_DATA_INCOMPLETE,
			ERROR_SMB_INVALID,
			ERROR_ADDITIONAL_DATA
		}

		public Error error;
	}

	/// <summary>
	/// Decoded value from the trace; registers holds the register results it was built from.
	/// </summary>
	public sealed class IrdTraceValueData : IrdTraceValueDataBase
	{
		public enum Direction
		{
			DIRECTION_TX = 0,
			DIRECTION_RX
		}

		public Direction             direction;
		public string                name;
		public object                value_raw;
		public string                value_string;
		public string                value_complete;
		public bool                  value_out_of_range;
		public string                unit;
		public System.Collections.ArrayList registers;
	}

	/// <summary>
	/// Error result for a traced value; type tells whether error_register or error_value holds the
	/// cause.
	/// </summary>
	public sealed class IrdTraceValueError : IrdTraceValueDataBase
	{
		public enum Type
		{
			TYPE_REGISTER = 0,
			TYPE_VALUE
		}

		public enum Error
		{
			ERROR_VALUE_INCOMPLETE = 0
		}

		public Type                  type;
		public IrdTraceRegisterError.Error error_register;
		public Error                 error_value;
	}
	#endregion // Trace DLL for I2C
}
