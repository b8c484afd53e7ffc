/*
 * Reads and writes one 2-byte standard timing entry in a shared byte list. The first byte holds
 * the horizontal width in steps of 8 pixels. The second packs the aspect ratio into bits 7–6 and
 * the refresh rate into bits 5–0.
 */
using System;

using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
    public class StandardTimingsData
    {
        public enum ImageAspectRatioEnum { RATIO_16_10, RATIO_4_3, RATIO_5_4, RATIO_16_9 }

        private ArrayListByte m_data;
        private int m_base_offset;

        public StandardTimingsData(ArrayListByte data, int base_offset)
        {
            m_data = data;
            m_base_offset = base_offset;
        }

        public bool FieldUsed
        {
            get
            {
                // The pair 01 01 marks an unused slot; any other pair counts as used.
                if (m_data[m_base_offset] == 0x01 && m_data[m_base_offset + 1] == 0x01)
                    return false;
                else
                    return true;
            }
            set
            {
                if (!value)
                {
                    m_data[m_base_offset] = 0x01;
                    m_data[m_base_offset + 1] = 0x01;
                }
                else
                {
                    // Enabling writes 01 00, which reads as 256 pixels, RATIO_16_10 and a rate of
                    // 60 until the other properties are set.
                    m_data[m_base_offset] = 0x01;
                    m_data[m_base_offset + 1] = 0x00;
                }
            }
        }

        public ushort HorizontalActivePixels
        {
            get
            {
                return (ushort)((m_data[m_base_offset] + 31) * 8);
            }
            set
            {
                // This range covers stored bytes 1 to 255. Example: 1024 gives 1024/8 − 31 = 97.
                // Widths not divisible by 8 are cut down, so 1030 also stores 97 and reads back as
                // 1024.
                if (value < 256 || value > 2288)
                    throw new System.ArgumentException();

                m_data[m_base_offset] = (byte)(value / 8 - 31);
            }
        }

        public ImageAspectRatioEnum ImageAspectRatio
        {
            get
            {
                return (ImageAspectRatioEnum)((m_data[m_base_offset + 1] >> 6) & 0x03);
            }
            set
            {
                int tmp = (m_data[m_base_offset + 1] & 0x3f) | (((int)value) << 6);
                m_data[m_base_offset + 1] = (byte)tmp;
            }
        }

        public byte RefreshRate
        {
            get
            {
                return (byte)((m_data[m_base_offset + 1] & 0x3f) + 60);
            }
            set
            {
                if (value < 60 || value > 123)
                    throw new System.ArgumentException();

                // Bits 7–6 are kept. Example: a rate of 75 with RATIO_4_3 (1) already set gives
                // 0x40 | 15 = 0x4F.
                int tmp = (m_data[m_base_offset + 1] & 0xc0) | (value - 60);
                m_data[m_base_offset + 1] = (byte)tmp;
            }
        }
    }
}
