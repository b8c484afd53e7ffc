/*
 * Views one 18-byte descriptor in a shared byte list as the range limits entry, marked by tag 253
 * in byte 3. Rate limits sit at offsets 5–8 and the pixel clock limit at 9. From offset 10 the
 * bytes hold either padding or the secondary GTF curve values read by StartFrequency, C, M, K and
 * J. SecondaryGTF decides which of the two layouts is used, so set it before writing the curve
 * values.
 */
using System;

using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
    public class MonitorRangeLimitsData
    {
        private ArrayListByte m_data;
        private int m_base_offset;

        public MonitorRangeLimitsData(ArrayListByte data, int base_offset)
        {
            m_data = data;
            m_base_offset = base_offset;
        }

        public bool FieldUsed
        {
            get
            {
                // Tag 16, written by the false branch, fails this test, so a cleared descriptor
                // reads as unused here.
                if (m_data[m_base_offset] == 0 &&
                    m_data[m_base_offset + 1] == 0 &&
                    m_data[m_base_offset + 2] == 0 &&
                    m_data[m_base_offset + 3] == 253 &&
                    m_data[m_base_offset + 4] == 0)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                {
                    m_data[m_base_offset] = 0;
                    m_data[m_base_offset + 1] = 0;
                    m_data[m_base_offset + 2] = 0;
                    m_data[m_base_offset + 3] = 253;
                    m_data[m_base_offset + 4] = 0;
                    // Enabling always leaves the descriptor in the plain layout: byte 10 is 0 and
                    // bytes 11–17 hold 0x0A and spaces.
                    SecondaryGTF = false;
                }
                else
                {
                    m_data[m_base_offset] = 0;
                    m_data[m_base_offset + 1] = 0;
                    m_data[m_base_offset + 2] = 0;
                    m_data[m_base_offset + 3] = 16;
                    m_data[m_base_offset + 4] = 0;
                }
            }
        }

        public byte MinimumVerticalRate
        {
            get
            {
                return m_data[m_base_offset + 5];
            }
            set
            {
                m_data[m_base_offset + 5] = value;
            }
        }

        public byte MaximumVerticalRate
        {
            get
            {
                return m_data[m_base_offset + 6];
            }
            set
            {
                m_data[m_base_offset + 6] = value;
            }
        }

        public byte MinimumHorizontalRate
        {
            get
            {
                return m_data[m_base_offset + 7];
            }
            set
            {
                m_data[m_base_offset + 7] = value;
            }
        }

        public byte MaximumHorizontalRate
        {
            get
            {
                return m_data[m_base_offset + 8];
            }
            set
            {
                m_data[m_base_offset + 8] = value;
            }
        }

        public ushort MaximumPixelClock
        {
            get
            {
                // The byte counts in steps of 10, so a stored 16 reads as 160 and the largest
                // value is 2550.
                return (ushort)(m_data[m_base_offset + 9] * 10);
            }
            set
            {
                if (value > 2550)
                    throw new System.ArgumentException();

                // Integer division drops the last digit: 165 is stored as 16 and reads back as
                // 160.
                m_data[m_base_offset + 9] = (byte)(value / 10);
            }
        }

        public bool SecondaryGTF
        {
            get
            {
                if (m_data[m_base_offset + 10] == 0x02)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                {
                    // Only byte 10 is written here; bytes 11–17 keep whatever they held, so the
                    // curve values must be set afterwards.
                    m_data[m_base_offset + 10] = 0x02;
                }
                else
                {
                    // Switching off overwrites offsets 12–17, which StartFrequency, C, M, K and J
                    // use, so those values are lost.
                    m_data[m_base_offset + 10] = 0x00;
                    m_data[m_base_offset + 11] = 0x0A;
                    for (int i = 12; i <= 17; i++)
                        m_data[m_base_offset + i] = 0x20;
                }
            }
        }

        public byte StartFrequency
        {
            get
            {
                return m_data[m_base_offset + 12];
            }
            set
            {
                m_data[m_base_offset + 12] = value;
            }
        }

        public byte C
        {
            get
            {
                return m_data[m_base_offset + 13];
            }
            set
            {
                // Only 0–127 is accepted; J has the same limit.
                if (value > 127)
                    throw new System.ArgumentException();

                m_data[m_base_offset + 13] = value;
            }
        }

        public ushort M
        {
            get
            {
                // The value is little-endian: byte 14 is the low half and byte 15 the high half,
                // so 0x34 0x12 reads as 0x1234 (4660).
                return (ushort)(m_data[m_base_offset + 14] | m_data[m_base_offset + 15] << 8);
            }
            set
            {
                m_data[m_base_offset + 14] = (byte)(value & 0xff);
                m_data[m_base_offset + 15] = (byte)((value >> 8) & 0xff);
            }
        }

        public byte K
        {
            get
            {
                return m_data[m_base_offset + 16];
            }
            set
            {
                m_data[m_base_offset + 16] = value;
            }
        }

        public byte J
        {
            get
            {
                return m_data[m_base_offset + 17];
            }
            set
            {
                if (value > 127)
                    throw new System.ArgumentException();

                m_data[m_base_offset + 17] = value;
            }
        }
    }
}
