/*
 * Converts tracer messages between the native STracerMessage struct and the managed TracerMessage,
 * in both directions. Each direction maps the message type case by case. It copies the data byte
 * and confirmation only for frame-data and bit-data messages, and converts the 64-bit timestamp
 * through Module helpers for every message. Fields that a message type does not use are left as
 * they were, so a reused target keeps data from an earlier message.
 */
namespace brabevex.I2cApi.DotNet {
using brabevex.I2cApi.Cpp;

internal sealed class ConvertMessage {

	/// <summary>
	/// unmanaged_msg must point to a valid native message; msg is filled in place rather than
	/// created.
	/// </summary>
	public static unsafe void ToManaged(STracerMessage *unmanaged_msg, TracerMessage msg) {
		int m;
		// A native type without a case here leaves msg.type unchanged, though the timestamp is
		// still overwritten below.
		switch (unmanaged_msg->type) {
		case STracerMessage_Type.MSG_FRAME_START:
			msg.type = TracerMessageType.MSG_FRAME_START;
			break;
		case STracerMessage_Type.MSG_FRAME_STOP:
			msg.type = TracerMessageType.MSG_FRAME_STOP;
			break;
		case STracerMessage_Type.MSG_FRAME_DATA:
			msg.type = TracerMessageType.MSG_FRAME_DATA;
			msg.data.data = unmanaged_msg->data.data;
			// NONE, ACK and NACK become 0, 1 and 2 before the cast to the managed enum; any other
			// native value falls back to 0, the same as NONE.
			switch (unmanaged_msg->data.confirmation) {
			case STracerMessageData_Confirmation.DATA_CONFIRMATION_NONE:
				m = 0;
				break;
			case STracerMessageData_Confirmation.DATA_CONFIRMATION_ACK:
				m = 1;
				break;
			case STracerMessageData_Confirmation.DATA_CONFIRMATION_NACK:
				m = 2;
				break;
			default:
				m = 0;
				break;
			}
			msg.data.confirmation = (TracerMessageDataConfirmation)m;
			break;
		case STracerMessage_Type.MSG_BIT_START:
			msg.type = TracerMessageType.MSG_BIT_START;
			break;
		case STracerMessage_Type.MSG_BIT_STOP:
			msg.type = TracerMessageType.MSG_BIT_STOP;
			break;
		case STracerMessage_Type.MSG_BIT_DATA:
			msg.type = TracerMessageType.MSG_BIT_DATA;
			msg.data.data = unmanaged_msg->data.data;
			switch (unmanaged_msg->data.confirmation) {
			case STracerMessageData_Confirmation.DATA_CONFIRMATION_NONE:
				m = 0;
				break;
			case STracerMessageData_Confirmation.DATA_CONFIRMATION_ACK:
				m = 1;
				break;
			case STracerMessageData_Confirmation.DATA_CONFIRMATION_NACK:
				m = 2;
				break;
			default:
				m = 0;
				break;
			}
			msg.data.confirmation = (TracerMessageDataConfirmation)m;
			break;
		case STracerMessage_Type.MSG_I2C_PROTOCOL_ERROR:
			msg.type = TracerMessageType.MSG_I2C_PROTOCOL_ERROR;
			break;
		case STracerMessage_Type.MSG_SMB_POWER_ON:
			msg.type = TracerMessageType.MSG_SMB_POWER_ON;
			break;
		case STracerMessage_Type.MSG_SMB_POWER_OFF:
			msg.type = TracerMessageType.MSG_SMB_POWER_OFF;
			break;
		}
		// This runs for every type, so start, stop and error messages also carry a timestamp.
		msg.timestamp = Module.GetTimestamp(&unmanaged_msg->timestamp);
	}

	/// <summary>
	/// Mirrors ToManaged: unmanaged_msg is written in place and must point to writable native
	/// memory.
	/// </summary>
	public static unsafe void ToUnmanaged(TracerMessage msg, STracerMessage *unmanaged_msg) {
		int l;
		switch (msg.type) {
		case TracerMessageType.MSG_FRAME_START:
			unmanaged_msg->type = STracerMessage_Type.MSG_FRAME_START;
			break;
		case TracerMessageType.MSG_FRAME_STOP:
			unmanaged_msg->type = STracerMessage_Type.MSG_FRAME_STOP;
			break;
		case TracerMessageType.MSG_FRAME_DATA:
			unmanaged_msg->type = STracerMessage_Type.MSG_FRAME_DATA;
			unmanaged_msg->data.data = msg.data.data;
			switch (msg.data.confirmation) {
			case TracerMessageDataConfirmation.DATA_CONFIRMATION_NONE:
				l = 0;
				break;
			case TracerMessageDataConfirmation.DATA_CONFIRMATION_ACK:
				l = 1;
				break;
			case TracerMessageDataConfirmation.DATA_CONFIRMATION_NACK:
				l = 2;
				break;
			default:
				l = 0;
				break;
			}
			unmanaged_msg->data.confirmation = (STracerMessageData_Confirmation)l;
			break;
		case TracerMessageType.MSG_BIT_START:
			unmanaged_msg->type = STracerMessage_Type.MSG_BIT_START;
			break;
		case TracerMessageType.MSG_BIT_STOP:
			unmanaged_msg->type = STracerMessage_Type.MSG_BIT_STOP;
			break;
		case TracerMessageType.MSG_BIT_DATA:
			unmanaged_msg->type = STracerMessage_Type.MSG_BIT_DATA;
			unmanaged_msg->data.data = msg.data.data;
			switch (msg.data.confirmation) {
			case TracerMessageDataConfirmation.DATA_CONFIRMATION_NONE:
				l = 0;
				break;
			case TracerMessageDataConfirmation.DATA_CONFIRMATION_ACK:
				l = 1;
				break;
			case TracerMessageDataConfirmation.DATA_CONFIRMATION_NACK:
				l = 2;
				break;
			default:
				l = 0;
				break;
			}
			unmanaged_msg->data.confirmation = (STracerMessageData_Confirmation)l;
			break;
		case TracerMessageType.MSG_I2C_PROTOCOL_ERROR:
			unmanaged_msg->type = STracerMessage_Type.MSG_I2C_PROTOCOL_ERROR;
			break;
		// MSG_DATA_LOST has no native counterpart, so the native type keeps whatever value it
		// held; only the timestamp is written.
		case TracerMessageType.MSG_DATA_LOST:
			break;
		case TracerMessageType.MSG_SMB_POWER_ON:
			unmanaged_msg->type = STracerMessage_Type.MSG_SMB_POWER_ON;
			break;
		case TracerMessageType.MSG_SMB_POWER_OFF:
			unmanaged_msg->type = STracerMessage_Type.MSG_SMB_POWER_OFF;
			break;
		}
		// The 64-bit timestamp is split into high and low 32-bit halves; for example,
		// 0x0000000100000002 passes 1 and 2.
		Module.SetTimestamp(&unmanaged_msg->timestamp, (uint)(msg.timestamp >> 32), (uint)msg.timestamp);
	}
}
}
