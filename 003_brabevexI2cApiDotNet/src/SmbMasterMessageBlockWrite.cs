namespace brabevex.I2cApi.DotNet
{
    public partial class SmbMasterMessageBlockWrite : SmbMasterMessageCmdBlock
    {
        public override object Clone()
        {
            // Passes this.Data to the constructor, which decides whether the list is copied.
            return (new SmbMasterMessageBlockWrite(this.Address, this.Command, this.Data, this.WithPec));
        }
    }
}
