namespace brabevex.I2cApi.DotNet
{
    public class SmbTracerMessageReadWord : SmbTracerMessageCmdWord
    {
        /// <summary>
        /// Same copy as write word; only the reported kind differs.
        /// </summary>
        public override object Clone()
        {
            SmbTracerMessageReadWord obj = (new SmbTracerMessageReadWord());
            obj.command = this.command;
            // Throws if command_name is null.
            obj.command_name = (this.command_name.Clone() as string);
            obj.pec = this.pec;
            obj.data_word = this.data_word;
            return obj;
        }
        public override SmbTracerMessage.MessageType get_Type()
        {
            return SmbTracerMessage.MessageType.READ_WORD;
        }
    }
}
