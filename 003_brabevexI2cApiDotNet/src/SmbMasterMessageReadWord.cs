namespace brabevex.I2cApi.DotNet
{
    public class SmbMasterMessageReadWord : SmbMasterMessageCmdWord
    {
        /// <summary>
        /// Copies the data word too, so a clone keeps any value already read.
        /// </summary>
        public override object Clone()
        {
            SmbMasterMessageReadWord obj = (new SmbMasterMessageReadWord());
            obj.Address = this.Address;
            obj.Command = this.Command;
            obj.Data = this.Data;
            obj.WithPec = this.WithPec;
            return obj;
        }
    }
}
