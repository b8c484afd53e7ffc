namespace brabevex.I2cApi.DotNet
{
    public class SmbMasterMessageReadByte : SmbMasterMessageCmdByte
    {
        /// <summary>
        /// Copies the data byte too, so a clone keeps any value already read.
        /// </summary>
        public override object Clone()
        {
            SmbMasterMessageReadByte obj = (new SmbMasterMessageReadByte());
            obj.Address = this.Address;
            obj.Command = this.Command;
            obj.Data = this.Data;
            obj.WithPec = this.WithPec;
            return obj;
        }
    }
}
