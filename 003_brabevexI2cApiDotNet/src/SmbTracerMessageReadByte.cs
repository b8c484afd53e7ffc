namespace brabevex.I2cApi.DotNet
{
    public class SmbTracerMessageReadByte : SmbTracerMessageCmdByte
    {
        /// <summary>
        /// Field-for-field the same copy as write byte; only the reported kind differs.
        /// </summary>
        public override object Clone()
        {
            SmbTracerMessageReadByte obj = (new SmbTracerMessageReadByte());
            obj.command = this.command;
            // Throws if command_name is null.
            obj.command_name = (this.command_name.Clone() as string);
            obj.pec = this.pec;
            obj.data_byte = this.data_byte;
            return obj;
        }
        public override SmbTracerMessage.MessageType get_Type()
        {
            return SmbTracerMessage.MessageType.READ_BYTE;
        }
    }
}
