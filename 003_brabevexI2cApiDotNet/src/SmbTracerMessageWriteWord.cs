namespace brabevex.I2cApi.DotNet
{
    public class SmbTracerMessageWriteWord : SmbTracerMessageCmdWord
    {
        /// <summary>
        /// Copies command, name, PEC flag and the 16-bit data word into a new instance.
        /// </summary>
        public override object Clone()
        {
            SmbTracerMessageWriteWord obj = (new SmbTracerMessageWriteWord());
            obj.command = this.command;
            // Throws if command_name is null.
            obj.command_name = (this.command_name.Clone() as string);
            obj.pec = this.pec;
            obj.data_word = this.data_word;
            return obj;
        }
        public override SmbTracerMessage.MessageType get_Type()
        {
            return SmbTracerMessage.MessageType.WRITE_WORD;
        }
    }
}
