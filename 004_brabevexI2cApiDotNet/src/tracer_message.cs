namespace brabevex.I2cApi.DotNet {
using System;

/// <summary>
/// Represents a structure for the data and confirmation parameters of a message.
/// </summary>
public struct TracerMessageData {
	/// <summary>
	/// Represents the data byte of the I2C communication.
	/// </summary>
	public byte data;

	/// <summary>
	/// Represents the status of the confirmation bit of the I2C communication.
	/// </summary>
	public TracerMessageDataConfirmation confirmation;
};

/// <summary>
/// Represents a Tracer message, which is triggered if a new I2C message has been detected.
/// </summary>
/// <remarks>
/// <para>
///	The only supported data bus for current hardware platform is about the I2C bus. If a new I2C
/// message is detected, the filter and the Tracer will manage the data. See <see
/// cref="Tracer.MessageList"/> and <xsl:text/>
/// <see cref="TracerMessageList"/> property for details.
/// </para>
/// </remarks>
/// <example>
/// 	<code>tracer_msg.type = MSG_FRAME_START;                //C#.
///  tracer_msg.data.data = 0x33;                            //Assignment of data.
///  tracer_msg.data.confirmation = DATA_CONFIRMATION_ACK;   //Send acknowledge.
///  timestamp = tracer_msg.timestamp;                       //Retrive timestamp.
///  msg = tracer_list[0] as TracerMessage;</code>
/// </example>
public sealed class TracerMessage : ICloneable {
	/// <summary>
	/// Represents a structure for data and confirmation.
	/// </summary>
	public TracerMessageData data;
	/// <summary>
	/// Represents the element for the type of a message.
	/// </summary>
	public TracerMessageType type;
	/// <summary>
	/// Represents the element for the timestamp of a message.
	/// </summary>
	public ulong timestamp;

	/// <summary>
	/// Clones this message.
	/// </summary>
	public object Clone() {
		TracerMessage cp = new TracerMessage();
		cp.type = type;
		// TracerMessageData is a struct, so assigning it copies it and the clone shares nothing.
		cp.data = data;
		cp.timestamp = timestamp;
		return cp;
	}
};
}
