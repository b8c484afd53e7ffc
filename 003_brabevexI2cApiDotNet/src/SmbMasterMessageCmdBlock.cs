namespace brabevex.I2cApi.DotNet
{
    public partial class SmbMasterMessageCmdBlock : SmbMasterMessageCmd
    {
        /// <summary>
        /// Read-only reference; callers change the block through the returned list, not by
        /// replacing it.
        /// </summary>
        public ArrayListByte Data
        {
            get { return m_data; }
        }
    }
}
