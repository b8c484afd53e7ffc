/*
 * Reads and writes one 18-byte display descriptor in a shared byte list as a manufacturer-defined
 * block. Bytes 0–2 and 4 are zero, byte 3 holds a tag from 0 to 15, and 13 payload bytes follow at
 * offset 5. Nothing is copied in, so every change lands directly in the list given to the
 * constructor.
 */
using System;

using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
    public class ManufacturerSpecifiedData
    {
        private ArrayListByte m_data;
        private int m_base_offset;

        public ManufacturerSpecifiedData(ArrayListByte data, int base_offset)
        {
            m_data = data;
            m_base_offset = base_offset;
        }

        public bool FieldUsed
        {
            get
            {
                // Example: the bytes 00 00 00 0F 00 count as used, while 00 00 00 10 00 do not,
                // because the tag 16 written by the false branch is above 15.
                if (m_data[m_base_offset] == 0 &&
                    m_data[m_base_offset + 1] == 0 &&
                    m_data[m_base_offset + 2] == 0 &&
                    m_data[m_base_offset + 3] <= 15 &&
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
                    m_data[m_base_offset + 3] = 0;
                    m_data[m_base_offset + 4] = 0;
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

        public byte Type
        {
            get
            {
                return m_data[m_base_offset + 3];
            }
            set
            {
                // Only 0–15 is accepted, the range FieldUsed treats as in use.
                if (value > 15)
                    throw new System.ArgumentException();

                m_data[m_base_offset + 3] = value;
            }
        }

        public byte[] Data
        {
            get
            {
                // Each read returns a new 13-byte array, so changing its elements leaves the
                // descriptor unchanged; assign Data to write back.
                byte[] ret = new byte[13];
                for (int i = 0; i < 13; i++)
                {
                    ret[i] = m_data[m_base_offset + 5 + i];
                }

                return ret;
            }
            set
            {
                if (value.Length != 13)
                    throw new ArgumentException();
                for (int i = 0; i < 13; i++)
                {
                    m_data[m_base_offset + 5 + i] = value[i];
                }
            }
        }
    }
}
