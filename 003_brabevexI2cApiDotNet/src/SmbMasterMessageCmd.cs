using System.Runtime.InteropServices;

namespace brabevex.I2cApi.DotNet
{
    public partial class SmbMasterMessageCmd : SmbMasterMessage
    {
        public byte Command
        {
            get { return m_cmd; }
            set { m_cmd = value; }
        }

        /// <summary>
        /// Marshalled as a one-byte value so the native side sees a single byte rather than a
        /// four-byte BOOL.
        /// </summary>
        public bool WithPec
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_with_pec; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_with_pec = value; }
        }
    }
}
