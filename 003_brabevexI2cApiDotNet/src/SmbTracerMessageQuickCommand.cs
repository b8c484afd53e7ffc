namespace brabevex.I2cApi.DotNet
{
    /// <summary>
    /// Tracer record of an SMBus quick command, which carries no command or data byte; only the PEC
    /// flag and direction are copied.
    /// </summary>
    public class SmbTracerMessageQuickCommand : SmbTracerMessage
    {
        public override object Clone()
        {
            // Built fresh rather than memberwise-cloned so Clone returns the concrete subtype.
            SmbTracerMessageQuickCommand obj = (new SmbTracerMessageQuickCommand());
            obj.pec = this.pec;
            obj.tx_direction = this.tx_direction;
            return obj;
        }
        public override SmbTracerMessage.MessageType get_Type()
        {
            return SmbTracerMessage.MessageType.QUICK_COMMAND;
        }
    }
}
