namespace brabevex.I2cApi.DotNet
{
    public partial class SmbMasterMessageCmdWord : SmbMasterMessageCmd
    {
        /// <summary>
        /// 16-bit data word, 0 to 65535, shared by write word and read word.
        /// </summary>
        public ushort Data
        {
            get { return m_data; }
            set { m_data = value; }
        }
    }
}
