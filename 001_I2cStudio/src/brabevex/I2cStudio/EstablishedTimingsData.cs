using System;

using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
    /// <summary>
    /// View over the three established-timings bytes (0x23 to 0x25): one flag a timing, from bit
    /// 7 of the first byte down; bits 6 to 0 of the third byte are the manufacturer's own timings.
    /// </summary>
    public class EstablishedTimingsData
    {
        /// <summary>
        /// In bit order: value i is bit 7 − i % 8 of byte i / 8. Example: TIMING_1152x870_75 (16)
        /// is bit 7 of the third byte.
        /// </summary>
        public enum TimingEnum
        {
            TIMING_720x400_70, TIMING_720x400_88, TIMING_640x480_60, TIMING_640x480_67,
            TIMING_640x480_72, TIMING_640x480_75, TIMING_800x600_56, TIMING_800x600_60,
            TIMING_800x600_72, TIMING_800x600_75, TIMING_832x624_75, TIMING_1024x768_87_INTERLACED,
            TIMING_1024x768_60, TIMING_1024x768_70, TIMING_1024x768_75, TIMING_1280x1024_75,
            TIMING_1152x870_75
        }

        private ArrayListByte m_data;
        private int m_base_offset;

        public EstablishedTimingsData(ArrayListByte data, int base_offset)
        {
            m_data = data;
            m_base_offset = base_offset;
        }

        public bool this[TimingEnum timing]
        {
            get
            {
                int i = (int)timing;
                return (m_data[m_base_offset + i / 8] & (0x80 >> (i % 8))) != 0;
            }
            set
            {
                int i = (int)timing;
                int b = m_data[m_base_offset + i / 8];
                if (value)
                    b |= 0x80 >> (i % 8);
                else
                    b &= ~(0x80 >> (i % 8));
                m_data[m_base_offset + i / 8] = (byte)b;
            }
        }

        /// <summary>
        /// The seven flags of the manufacturer's timings, bits 6 to 0 of the third byte.
        /// </summary>
        public byte ManufacturerTimings
        {
            get
            {
                return (byte)(m_data[m_base_offset + 2] & 0x7f);
            }
            set
            {
                // Bit 7 belongs to TIMING_1152x870_75.
                if (value > 0x7f)
                    throw new ArgumentException();

                m_data[m_base_offset + 2] = (byte)((m_data[m_base_offset + 2] & 0x80) | value);
            }
        }
    }
}
