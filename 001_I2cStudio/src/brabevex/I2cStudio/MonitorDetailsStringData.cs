/*
 * Views one 18-byte descriptor in a shared byte list as a text entry. Byte 3 selects monitor name,
 * plain text or serial number, and up to 13 characters follow at offset 5, ended by 0x0A and
 * padded with spaces. All reads and writes go straight to the list.
 */
using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
    public class MonitorDetailsStringData
    {
        public enum DataTypeEnum { NAME = 0xfc, ASCII_STRING = 0xfe, SERIAL_NUMBER = 0xff}

        private ArrayListByte m_data;
        private int m_base_offset;

        public MonitorDetailsStringData(ArrayListByte data, int base_offset)
        {
            m_data = data;
            m_base_offset = base_offset;
        }

        public bool FieldUsed
        {
            get
            {
                // Byte 3 is left out of this test; the switch below accepts only the three tags in
                // DataTypeEnum, so any other tag, including the 16 written by the false branch,
                // reads as unused.
                if (m_data[m_base_offset] == 0 &&
                    m_data[m_base_offset + 1] == 0 &&
                    m_data[m_base_offset + 2] == 0 &&
                    m_data[m_base_offset + 4] == 0)
                {
                    switch (DataType)
                    {
                        case DataTypeEnum.NAME:
                        case DataTypeEnum.ASCII_STRING:
                        case DataTypeEnum.SERIAL_NUMBER:
                            return true;
                    }

                    return false;
                }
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
                    m_data[m_base_offset + 4] = 0;
                    // Enabling turns the descriptor into an empty serial-number entry; Data = ""
                    // writes 0x0A at offset 5 and spaces in the other 12 bytes.
                    DataType = DataTypeEnum.SERIAL_NUMBER;
                    Data = "";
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

        public DataTypeEnum DataType
        {
            get
            {
                // Any byte is cast, so a value outside the three named members can come back.
                return (DataTypeEnum)m_data[m_base_offset + 3];
            }
            set
            {
                m_data[m_base_offset + 3] = (byte)value;
            }
        }

        public string Data
        {
            get
            {
                string ret = "";
                for (int i = 0; i < 13; i++)
                {
                    // Characters after the first 0x0A are ignored; with no 0x0A, all 13 bytes,
                    // trailing spaces included, are returned.
                    if (m_data[m_base_offset + 5 + i] == 0x0A)
                        break;

                    ret += (char)m_data[m_base_offset + 5 + i];
                }

                return ret;
            }
            set
            {
                byte ch;
                // Example: "ABC" is written as 41 42 43 0A followed by nine 0x20 bytes. A string
                // of 13 or more characters fills all 13 bytes with no 0x0A, and each char keeps
                // only its low 8 bits.
                for (int i = 0; i < 13; i++)
                {
                    if (i < value.Length)
                        ch = (byte)value[i];
                    else if (i == value.Length)
                        ch = 0x0A;
                    else
                        ch = 0x20;
                    m_data[m_base_offset + 5 + i] = ch;
                }
            }
        }
    }
}
