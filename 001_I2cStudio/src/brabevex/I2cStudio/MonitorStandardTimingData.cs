/*
 * Views one 18-byte descriptor in a shared byte list as a block of extra standard timings, marked
 * by tag 250 in byte 3. Six StandardTimingsData views cover the 2-byte slots at offsets 5, 7, 9,
 * 11, 13 and 15. All of them write into the same list as this object.
 */
using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
    public class MonitorStandardTimingData
    {
        private ArrayListByte m_data;
        private StandardTimingsData[] m_standard_timings;
        private int m_base_offset;

        public MonitorStandardTimingData(ArrayListByte data, int base_offset)
        {
            m_data = data;
            m_base_offset = base_offset;
            m_standard_timings = new StandardTimingsData[6];
            m_standard_timings[0] = new StandardTimingsData(m_data, base_offset + 5);
            m_standard_timings[1] = new StandardTimingsData(m_data, base_offset + 7);
            m_standard_timings[2] = new StandardTimingsData(m_data, base_offset + 9);
            m_standard_timings[3] = new StandardTimingsData(m_data, base_offset + 11);
            m_standard_timings[4] = new StandardTimingsData(m_data, base_offset + 13);
            m_standard_timings[5] = new StandardTimingsData(m_data, base_offset + 15);
        }

        public bool FieldUsed
        {
            get
            {
                if (m_data[m_base_offset] == 0 &&
                    m_data[m_base_offset + 1] == 0 &&
                    m_data[m_base_offset + 2] == 0 &&
                    m_data[m_base_offset + 3] == 250 &&
                    m_data[m_base_offset + 4] == 0)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                {
                    // This is checked before the header bytes below are written. The slots are
                    // therefore reset to unused only when the descriptor was not already a timing
                    // block, and an existing block keeps its entries.
                    if (!FieldUsed)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            m_standard_timings[i].FieldUsed = false;
                        }
                    }
                    m_data[m_base_offset] = 0;
                    m_data[m_base_offset + 1] = 0;
                    m_data[m_base_offset + 2] = 0;
                    m_data[m_base_offset + 3] = 250;
                    m_data[m_base_offset + 4] = 0;
                    // Byte 17, after the last slot, is set to 0x0A.
                    m_data[m_base_offset + 17] = 10;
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

        public StandardTimingsData[] StandardTiming
        {
            get
            {
                // The array itself is returned, so its elements are the live views, and replacing
                // one changes what this object holds.
                return m_standard_timings;
            }
        }
    }
}
