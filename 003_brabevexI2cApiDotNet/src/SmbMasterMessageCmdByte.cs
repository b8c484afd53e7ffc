namespace brabevex.I2cApi.DotNet
{
    public partial class SmbMasterMessageCmdByte : SmbMasterMessageCmd
    {
        /// <summary>
        /// One data byte, 0 to 255, used by both write byte and read byte.
        /// </summary>
        public byte Data
        {
            get { return m_data; }
            set { m_data = value; }
        }
    }
}
