namespace brabevex.I2cApi.DotNet
{
    public class SmbTracerMessageSendByte : SmbTracerMessageByte
    {
        public override object Clone()
        {
            SmbTracerMessageSendByte obj = (new SmbTracerMessageSendByte());
            obj.pec = this.pec;
            obj.data_byte = this.data_byte;
            return obj;
        }
        public override SmbTracerMessage.MessageType get_Type()
        {
            return SmbTracerMessage.MessageType.SEND_BYTE;
        }
    }
}
