namespace brabevex.I2cApi.DotNet
{
    public class SmbMasterMessageWriteByte : SmbMasterMessageCmdByte
    {
        /// <summary>
        /// Copies address, command, data byte and PEC flag through the public properties.
        /// </summary>
        public override object Clone()
        {
            SmbMasterMessageWriteByte obj = (new SmbMasterMessageWriteByte());
            obj.Address = this.Address;
            obj.Command = this.Command;
            obj.Data = this.Data;
            obj.WithPec = this.WithPec;
            return obj;
        }
    }
}
