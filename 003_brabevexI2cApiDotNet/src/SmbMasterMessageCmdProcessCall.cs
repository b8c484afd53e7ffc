namespace brabevex.I2cApi.DotNet
{
    public partial class SmbMasterMessageCmdProcessCall : SmbMasterMessageCmd
    {
        /// <summary>
        /// Copies both the word to send and the word received, plus address, command and PEC flag.
        /// </summary>
        public override object Clone()
        {
            SmbMasterMessageCmdProcessCall obj = (new SmbMasterMessageCmdProcessCall());
            obj.Address = this.Address;
            obj.Command = this.Command;
            obj.DataTx = this.DataTx;
            obj.DataRx = this.DataRx;
            obj.WithPec = this.WithPec;
            return obj;
        }

        public ushort DataTx
        {
            get { return m_data_tx; }
            set { m_data_tx = value; }
        }

        public ushort DataRx
        {
            get { return m_data_rx; }
            set { m_data_rx = value; }
        }
    }
}
