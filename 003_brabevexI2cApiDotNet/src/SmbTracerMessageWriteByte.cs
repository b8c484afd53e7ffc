namespace brabevex.I2cApi.DotNet
{
    public class SmbTracerMessageWriteByte : SmbTracerMessageCmdByte
    {
        /// <summary>
        /// Copies command, name, PEC flag and data byte into a new instance of this exact subtype.
        /// </summary>
        public override object Clone()
        {
            SmbTracerMessageWriteByte obj = (new SmbTracerMessageWriteByte());
            obj.command = this.command;
            // Throws if command_name is null, so every traced command must carry a name string.
            obj.command_name = (this.command_name.Clone() as string);
            obj.pec = this.pec;
            obj.data_byte = this.data_byte;
            return obj;
        }
        public override SmbTracerMessage.MessageType get_Type()
        {
            return SmbTracerMessage.MessageType.WRITE_BYTE;
        }
    }
}
