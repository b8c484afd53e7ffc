namespace brabevex.I2cApi.DotNet
{
    public partial class SmbTracerMessageProcessCall : SmbTracerMessageCmd
    {
        /// <summary>
        /// Keeps both the word sent and the word returned, so a process call needs two data fields.
        /// </summary>
        public override object Clone()
        {
            SmbTracerMessageProcessCall obj = (new SmbTracerMessageProcessCall());
            obj.command = this.command;
            // Throws if command_name is null.
            obj.command_name = (this.command_name.Clone() as string);
            obj.pec = this.pec;
            obj.data_word = this.data_word;
            obj.result_word = this.result_word;
            return obj;
        }
        public override SmbTracerMessage.MessageType get_Type()
        {
            return SmbTracerMessage.MessageType.PROCESS_CALL;
        }
    }
}
