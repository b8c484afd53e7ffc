namespace brabevex.I2cApi.DotNet
{
	/// <summary>
	/// Board types.
	/// </summary>
	public enum BoardType
	{
		/// <summary>
		/// Values start at 0 and increase by one in declaration order. Reordering the members
		/// changes their numeric values.
		/// </summary>
		TRACII_100		= 0,
		TRACII_400,
		TRACII_XL,
		CONNII,
		CONNII_MM,
		DUMMY
	};

	/// <summary>
	/// Trace mode.
	/// </summary>
	public enum TraceMode
	{
		MODE_FRAME	= 0,
		MODE_BIT
	};

	/// <summary>Confirmation of a <see cref="TracerMessageType.MSG_FRAME_DATA"/> message.</summary>
	public enum TracerMessageDataConfirmation
	{
		/// <summary>No confirmation.</summary>
		DATA_CONFIRMATION_NONE = 0,
		/// <summary>ACK.</summary>
		DATA_CONFIRMATION_ACK,
		/// <summary>NACK.</summary>
		DATA_CONFIRMATION_NACK
	}

	/// <summary>Tracer message types.</summary>
	public enum TracerMessageType
	{
		/// <summary>
		/// The numeric values follow declaration order from 0. Inserting a member shifts every
		/// later value.
		/// </summary>
		MSG_FRAME_START = 0,
		MSG_FRAME_STOP,
		MSG_FRAME_DATA,
		MSG_BIT_START,
		MSG_BIT_STOP,
		MSG_BIT_DATA,
		MSG_I2C_PROTOCOL_ERROR,
		MSG_DATA_LOST,
		MSG_SMB_POWER_ON,
		MSG_SMB_POWER_OFF
	}
}
