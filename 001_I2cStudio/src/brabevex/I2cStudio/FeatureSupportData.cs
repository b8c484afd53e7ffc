using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
    /// <summary>
    /// View over the feature-support byte (0x18): power management in bits 7 to 5, the display
    /// type in bits 4 to 3 and three flags in bits 2 to 0.
    /// </summary>
    public class FeatureSupportData
    {
        /// <summary>
        /// The two-bit field in bits 4 to 3 is read in the enum's declared order.
        /// </summary>
        public enum DisplayTypeEnum { MONOCHROME, RGB_COLOR, NON_RGB_COLOR, UNDEFINED }

        private ArrayListByte m_data;
        private int m_base_offset;

        public FeatureSupportData(ArrayListByte data, int base_offset)
        {
            m_data = data;
            m_base_offset = base_offset;
        }

        private bool GetBit(int bit_index)
        {
            return (m_data[m_base_offset] & (1 << bit_index)) != 0;
        }

        private void SetBit(int bit_index, bool val)
        {
            // Read-modify-write on one bit, so the other bits in the byte stay as they were.
            int b = m_data[m_base_offset];
            if (val)
                b |= 1 << bit_index;
            else
                b &= ~(1 << bit_index);
            m_data[m_base_offset] = (byte)b;
        }

        public bool Standby
        {
            get { return GetBit(7); }
            set { SetBit(7, value); }
        }

        public bool Suspend
        {
            get { return GetBit(6); }
            set { SetBit(6, value); }
        }

        public bool ActiveOff
        {
            get { return GetBit(5); }
            set { SetBit(5, value); }
        }

        public DisplayTypeEnum DisplayType
        {
            get
            {
                return (DisplayTypeEnum)((m_data[m_base_offset] >> 3) & 0x03);
            }
            set
            {
                int tmp = (m_data[m_base_offset] & 0xe7) | (((int)value & 0x03) << 3);
                m_data[m_base_offset] = (byte)tmp;
            }
        }

        /// <summary>
        /// The display uses the sRGB colour space as its default.
        /// </summary>
        public bool StandardDefaultColorSpace
        {
            get { return GetBit(2); }
            set { SetBit(2, value); }
        }

        /// <summary>
        /// The first detailed timing is the preferred timing mode.
        /// </summary>
        public bool PreferredTimingMode
        {
            get { return GetBit(1); }
            set { SetBit(1, value); }
        }

        /// <summary>
        /// The display supports timings after the default GTF.
        /// </summary>
        public bool DefaultGTF
        {
            get { return GetBit(0); }
            set { SetBit(0, value); }
        }
    }
}
