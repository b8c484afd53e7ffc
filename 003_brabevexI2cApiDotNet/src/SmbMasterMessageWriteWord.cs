namespace brabevex.I2cApi.DotNet
{
    public class SmbMasterMessageWriteWord : SmbMasterMessageCmdWord
    {
        /// <summary>
        /// Copies address, command, data word and PEC flag.
        /// </summary>
        public override object Clone()
        {
            SmbMasterMessageWriteWord obj = (new SmbMasterMessageWriteWord());
            obj.Address = this.Address;
            obj.Command = this.Command;
            obj.Data = this.Data;
            obj.WithPec = this.WithPec;
            return obj;
        }
    }
}
