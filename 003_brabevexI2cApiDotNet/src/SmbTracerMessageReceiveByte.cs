namespace brabevex.I2cApi.DotNet
{
    public class SmbTracerMessageReceiveByte : SmbTracerMessageByte
    {
        public override object Clone()
        {
            SmbTracerMessageReceiveByte obj = (new SmbTracerMessageReceiveByte());
            obj.pec = this.pec;
            obj.data_byte = this.data_byte;
            return obj;
        }
        public override SmbTracerMessage.MessageType get_Type()
        {
            return SmbTracerMessage.MessageType.RECEIVE_BYTE;
        }
    }
}
