using System;

using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
    /// <summary>
    /// View over an 18-byte colour-point descriptor, tagged 251 at offset 3. It holds two white
    /// points of five bytes each, at offsets 5 and 10: index, low bits of x and y, x, y and gamma.
    /// An index of 0 marks a white point unused.
    /// </summary>
    public class ColorPointData
    {
        private ArrayListByte m_data;
        private int m_base_offset;

        public ColorPointData(ArrayListByte data, int base_offset)
        {
            m_data = data;
            m_base_offset = base_offset;
        }

        public bool FieldUsed
        {
            get
            {
                if (m_data[m_base_offset] == 0 &&
                    m_data[m_base_offset + 1] == 0 &&
                    m_data[m_base_offset + 2] == 0 &&
                    m_data[m_base_offset + 3] == 251 &&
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
                    m_data[m_base_offset + 3] = 251;
                    m_data[m_base_offset + 4] = 0;
                    // Both white points start unused; a line feed and two spaces pad bytes 15 to 17.
                    m_data[m_base_offset + 5] = 0;
                    m_data[m_base_offset + 10] = 0;
                    m_data[m_base_offset + 15] = 0x0A;
                    m_data[m_base_offset + 16] = 0x20;
                    m_data[m_base_offset + 17] = 0x20;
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

        /// <summary>
        /// Ten-bit fraction: eight high bits in the byte at point + 2 (x) or point + 3 (y), two low
        /// bits in bits 3 to 2 (x) or 1 to 0 (y) of the byte at point + 1. It reads as value / 1024.
        /// </summary>
        private double GetCoordinate(int point, int index)
        {
            int low = (m_data[m_base_offset + point + 1] >> (2 - 2 * index)) & 0x03;
            return ((m_data[m_base_offset + point + 2 + index] << 2) | low) / 1024.0;
        }

        private void SetCoordinate(int point, int index, double value)
        {
            if (value < 0.0 || value >= 1.0)
                throw new System.ArgumentException();

            int tmp = (int)Math.Round(value * 1024);
            if (tmp > 1023)
                tmp = 1023;
            m_data[m_base_offset + point + 2 + index] = (byte)(tmp >> 2);
            // Keeps the other coordinate's low bits untouched.
            int shift = 2 - 2 * index;
            int val = m_data[m_base_offset + point + 1] & ~(0x03 << shift);
            m_data[m_base_offset + point + 1] = (byte)(val | ((tmp & 0x03) << shift));
        }

        /// <summary>
        /// Stored as gamma × 100 − 100, as DisplayTransferCharacteristic; 0xFF reads as
        /// double.MaxValue both ways.
        /// </summary>
        private double GetGamma(int point)
        {
            if (m_data[m_base_offset + point + 4] == 0xff)
                return double.MaxValue;
            else
                return (m_data[m_base_offset + point + 4] + 100.0) / 100.0;
        }

        private void SetGamma(int point, double value)
        {
            if (value == double.MaxValue)
            {
                m_data[m_base_offset + point + 4] = 0xff;
                return;
            }

            if (value < 1.0 || value > 3.54)
                throw new System.ArgumentException();

            m_data[m_base_offset + point + 4] = (byte)Math.Round((value * 100) - 100.0);
        }

        public byte WhitePointIndex1
        {
            get { return m_data[m_base_offset + 5]; }
            set { m_data[m_base_offset + 5] = value; }
        }

        public double WhiteX1
        {
            get { return GetCoordinate(5, 0); }
            set { SetCoordinate(5, 0, value); }
        }

        public double WhiteY1
        {
            get { return GetCoordinate(5, 1); }
            set { SetCoordinate(5, 1, value); }
        }

        public double Gamma1
        {
            get { return GetGamma(5); }
            set { SetGamma(5, value); }
        }

        public byte WhitePointIndex2
        {
            get { return m_data[m_base_offset + 10]; }
            set { m_data[m_base_offset + 10] = value; }
        }

        public double WhiteX2
        {
            get { return GetCoordinate(10, 0); }
            set { SetCoordinate(10, 0, value); }
        }

        public double WhiteY2
        {
            get { return GetCoordinate(10, 1); }
            set { SetCoordinate(10, 1, value); }
        }

        public double Gamma2
        {
            get { return GetGamma(10); }
            set { SetGamma(10, value); }
        }
    }
}
