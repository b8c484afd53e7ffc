using System;

using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
    /// <summary>
    /// View over an 18-byte descriptor read as a detailed timing. A non-zero pixel clock in bytes 0
    /// and 1 marks it as one; with a zero clock the bytes are a display descriptor instead.
    /// </summary>
    public class DetailedTimingData
    {
        public enum SyncTypeEnum { ANALOG_COMPOSITE, BIPOLAR_ANALOG_COMPOSITE, DIGITAL_COMPOSITE, DIGITAL_SEPARATE }
        /// <summary>
        /// The values are bits 6, 5 and 0 of byte 17 read as one number; 0 and 1 both mean no
        /// stereo.
        /// </summary>
        public enum StereoEnum
        {
            NONE = 0, FIELD_SEQUENTIAL_RIGHT = 2, INTERLEAVED_RIGHT_EVEN = 3, FIELD_SEQUENTIAL_LEFT = 4,
            INTERLEAVED_LEFT_EVEN = 5, INTERLEAVED_4WAY = 6, SIDE_BY_SIDE = 7
        }

        private ArrayListByte m_data;
        private int m_base_offset;

        public DetailedTimingData(ArrayListByte data, int base_offset)
        {
            m_data = data;
            m_base_offset = base_offset;
        }

        public bool FieldUsed
        {
            get
            {
                if (m_data[m_base_offset] == 0 && m_data[m_base_offset + 1] == 0)
                    return false;
                else
                    return true;
            }
            set
            {
                if (value)
                {
                    // Switching on a descriptor that is not a timing yet clears it and sets the
                    // smallest clock, 10 kHz; a timing already in use keeps its values.
                    if (!FieldUsed)
                    {
                        for (int i = 0; i < 18; i++)
                            m_data[m_base_offset + i] = 0;
                        m_data[m_base_offset] = 1;
                    }
                }
                else
                {
                    // The same unused descriptor (tag 16) the other descriptor views write.
                    m_data[m_base_offset] = 0;
                    m_data[m_base_offset + 1] = 0;
                    m_data[m_base_offset + 2] = 0;
                    m_data[m_base_offset + 3] = 16;
                    m_data[m_base_offset + 4] = 0;
                }
            }
        }

        /// <summary>
        /// Value of bits shift to shift + bits − 1 of the descriptor byte at offset.
        /// </summary>
        private int GetBits(int offset, int shift, int bits)
        {
            return (m_data[m_base_offset + offset] >> shift) & ((1 << bits) - 1);
        }

        private void SetBits(int offset, int shift, int bits, int value)
        {
            // Read-modify-write, so the other bits in the byte stay as they were.
            int mask = ((1 << bits) - 1) << shift;
            int tmp = (m_data[m_base_offset + offset] & ~mask) | ((value << shift) & mask);
            m_data[m_base_offset + offset] = (byte)tmp;
        }

        /// <summary>
        /// A value split over two bytes: its low_bits low bits in one byte, the bits above them in
        /// another. Example: the horizontal active pixels are byte 2 plus bits 7 to 4 of byte 4.
        /// </summary>
        private ushort GetField(int low_offset, int low_shift, int low_bits, int high_offset, int high_shift, int high_bits)
        {
            return (ushort)(GetBits(low_offset, low_shift, low_bits) | (GetBits(high_offset, high_shift, high_bits) << low_bits));
        }

        private void SetField(ushort value, int low_offset, int low_shift, int low_bits, int high_offset, int high_shift, int high_bits)
        {
            // Refuses values that do not fit into the bits of the field.
            if (value >= (1 << (low_bits + high_bits)))
                throw new System.ArgumentException();

            SetBits(low_offset, low_shift, low_bits, value);
            SetBits(high_offset, high_shift, high_bits, value >> low_bits);
        }

        /// <summary>
        /// In kHz, stored in 10 kHz steps least significant byte first, so the setter rounds down.
        /// Example: 108000 is stored as 10800 (0x2A30).
        /// </summary>
        public uint PixelClock
        {
            get
            {
                return (uint)((m_data[m_base_offset] | (m_data[m_base_offset + 1] << 8)) * 10);
            }
            set
            {
                // A clock below 10 kHz would be stored as 0 and turn the timing into a descriptor.
                if (value < 10 || value > 655350)
                    throw new System.ArgumentException();

                m_data[m_base_offset] = (byte)((value / 10) & 0xff);
                m_data[m_base_offset + 1] = (byte)(((value / 10) >> 8) & 0xff);
            }
        }

        public ushort HorizontalActive
        {
            get { return GetField(2, 0, 8, 4, 4, 4); }
            set { SetField(value, 2, 0, 8, 4, 4, 4); }
        }

        public ushort HorizontalBlanking
        {
            get { return GetField(3, 0, 8, 4, 0, 4); }
            set { SetField(value, 3, 0, 8, 4, 0, 4); }
        }

        public ushort VerticalActive
        {
            get { return GetField(5, 0, 8, 7, 4, 4); }
            set { SetField(value, 5, 0, 8, 7, 4, 4); }
        }

        public ushort VerticalBlanking
        {
            get { return GetField(6, 0, 8, 7, 0, 4); }
            set { SetField(value, 6, 0, 8, 7, 0, 4); }
        }

        public ushort HorizontalSyncOffset
        {
            get { return GetField(8, 0, 8, 11, 6, 2); }
            set { SetField(value, 8, 0, 8, 11, 6, 2); }
        }

        public ushort HorizontalSyncPulseWidth
        {
            get { return GetField(9, 0, 8, 11, 4, 2); }
            set { SetField(value, 9, 0, 8, 11, 4, 2); }
        }

        /// <summary>
        /// Six bits: bits 7 to 4 of byte 10 and bits 3 to 2 of byte 11.
        /// </summary>
        public ushort VerticalSyncOffset
        {
            get { return GetField(10, 4, 4, 11, 2, 2); }
            set { SetField(value, 10, 4, 4, 11, 2, 2); }
        }

        public ushort VerticalSyncPulseWidth
        {
            get { return GetField(10, 0, 4, 11, 0, 2); }
            set { SetField(value, 10, 0, 4, 11, 0, 2); }
        }

        /// <summary>
        /// In millimetres.
        /// </summary>
        public ushort HorizontalImageSize
        {
            get { return GetField(12, 0, 8, 14, 4, 4); }
            set { SetField(value, 12, 0, 8, 14, 4, 4); }
        }

        public ushort VerticalImageSize
        {
            get { return GetField(13, 0, 8, 14, 0, 4); }
            set { SetField(value, 13, 0, 8, 14, 0, 4); }
        }

        public byte HorizontalBorder
        {
            get { return m_data[m_base_offset + 15]; }
            set { m_data[m_base_offset + 15] = value; }
        }

        public byte VerticalBorder
        {
            get { return m_data[m_base_offset + 16]; }
            set { m_data[m_base_offset + 16] = value; }
        }

        public bool Interlaced
        {
            get { return GetBits(17, 7, 1) == 1; }
            set { SetBits(17, 7, 1, value ? 1 : 0); }
        }

        public StereoEnum Stereo
        {
            get
            {
                int tmp = (GetBits(17, 5, 2) << 1) | GetBits(17, 0, 1);
                if (tmp == 1)
                    return StereoEnum.NONE;
                return (StereoEnum)tmp;
            }
            set
            {
                SetBits(17, 5, 2, (int)value >> 1);
                SetBits(17, 0, 1, (int)value);
            }
        }

        public SyncTypeEnum SyncType
        {
            get { return (SyncTypeEnum)GetBits(17, 3, 2); }
            set { SetBits(17, 3, 2, (int)value); }
        }

        /// <summary>
        /// Bit 2 of byte 17 for separate digital sync; the same bit as Serrations.
        /// </summary>
        public bool VerticalSyncPositive
        {
            get { return GetBits(17, 2, 1) == 1; }
            set { SetBits(17, 2, 1, value ? 1 : 0); }
        }

        /// <summary>
        /// Bit 2 of byte 17 for analog and digital composite sync; the same bit as
        /// VerticalSyncPositive.
        /// </summary>
        public bool Serrations
        {
            get { return GetBits(17, 2, 1) == 1; }
            set { SetBits(17, 2, 1, value ? 1 : 0); }
        }

        /// <summary>
        /// Bit 1 of byte 17 for digital sync; the same bit as SyncOnRgb.
        /// </summary>
        public bool HorizontalSyncPositive
        {
            get { return GetBits(17, 1, 1) == 1; }
            set { SetBits(17, 1, 1, value ? 1 : 0); }
        }

        /// <summary>
        /// Bit 1 of byte 17 for analog sync: sync on all three RGB lines rather than on green only;
        /// the same bit as HorizontalSyncPositive.
        /// </summary>
        public bool SyncOnRgb
        {
            get { return GetBits(17, 1, 1) == 1; }
            set { SetBits(17, 1, 1, value ? 1 : 0); }
        }
    }
}
