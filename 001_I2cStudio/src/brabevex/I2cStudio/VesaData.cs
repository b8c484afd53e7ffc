/*
 * Holds one 128-byte EDID base block and exposes its fields as properties that decode and encode
 * bytes in place. Sub-structures are reached through view objects that all read and write the same
 * list. A block comes either from 128 existing bytes or from a built-in default. Edits change the
 * list directly, and the checksum in the last byte is recomputed only when RawData is read.
 */
using System;

using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
	public partial class VesaData
	{
		/// <summary>
		/// This is the only storage: every property here and every view built by Init indexes into
		/// this list, so its length stays 128.
		/// </summary>
		private ArrayListByte m_data;

		private VideoInputDefinitionData m_video_input_definition;
		private FeatureSupportData m_feature_support;

        private EstablishedTimingsData m_established_timings;
        private StandardTimingsData[] m_standard_timings;
        private DetailedTimingData[] m_detailed_timing;
        private MonitorDetailsStringData[] m_monitor_details_string;
        private MonitorRangeLimitsData[] m_monitor_range_limits;
        private ColorPointData[] m_color_point;
        private MonitorStandardTimingData[] m_monitor_standard_timing;
        private ManufacturerSpecifiedData[] m_manufacturer_specified;

        public VesaData(ArrayListByte data)
		{
			// Any other length is rejected, because the fixed offsets below reach up to byte 0x7f.
			if (data.Count != 128)
				throw new ArgumentException();

			// Kept as data.Clone(), and Init builds the views over that object.
			m_data = (ArrayListByte)data.Clone();
            Init();
		}

		public VesaData()
		{
		    // Starts with the fixed 8-byte header 00 FF FF FF FF FF FF 00; the loop then adds 120
		    // zero bytes to reach 128.
		    m_data = new ArrayListByte();
		    m_data.Add(0x00);
		    m_data.Add(0xFF);
		    m_data.Add(0xFF);
		    m_data.Add(0xFF);
		    m_data.Add(0xFF);
		    m_data.Add(0xFF);
		    m_data.Add(0xFF);
		    m_data.Add(0x00);
		    for (int i = 0; i < 120; i++)
		        m_data.Add((byte)0);
            Init();

            // set default values
            ManufacturerName = "AAA";
            Version = 1;
            Revision = 3;
            // All eight standard timing slots are marked unused (01 01), so a fresh block lists
            // none.
            StandardTimings[0].FieldUsed = false;
            StandardTimings[1].FieldUsed = false;
            StandardTimings[2].FieldUsed = false;
            StandardTimings[3].FieldUsed = false;
            StandardTimings[4].FieldUsed = false;
            StandardTimings[5].FieldUsed = false;
            StandardTimings[6].FieldUsed = false;
		    StandardTimings[7].FieldUsed = false;
			DetailedTiming[0].FieldUsed = false;
			DetailedTiming[1].FieldUsed = false;
			DetailedTiming[2].FieldUsed = false;
			DetailedTiming[3].FieldUsed = false;
		}

		/// <summary>
		/// Builds the views over m_data: each property of a view reads and writes these bytes, so the
		/// views must be rebuilt whenever m_data is replaced. Each of the four 18-byte descriptors at
		/// 0x36, 0x48, 0x5A and 0x6C is seen through every descriptor view; its FieldUsed tells which
		/// one it is.
		/// </summary>
		private void Init()
		{
			// VideoInputDefinitionData takes no offset; it indexes byte 0x14 itself.
			m_video_input_definition = new VideoInputDefinitionData(m_data);
			m_feature_support = new FeatureSupportData(m_data, 0x18);
			m_established_timings = new EstablishedTimingsData(m_data, 0x23);

			// Eight 2-byte slots run from 0x26 to 0x35.
			m_standard_timings = new StandardTimingsData[8];
			for (int i = 0; i < 8; i++)
				m_standard_timings[i] = new StandardTimingsData(m_data, 0x26 + 2 * i);

			m_detailed_timing = new DetailedTimingData[4];
			m_monitor_details_string = new MonitorDetailsStringData[4];
			m_monitor_range_limits = new MonitorRangeLimitsData[4];
			m_color_point = new ColorPointData[4];
			m_monitor_standard_timing = new MonitorStandardTimingData[4];
			m_manufacturer_specified = new ManufacturerSpecifiedData[4];
			for (int i = 0; i < 4; i++)
			{
				int offset = 0x36 + 18 * i;
				m_detailed_timing[i] = new DetailedTimingData(m_data, offset);
				m_monitor_details_string[i] = new MonitorDetailsStringData(m_data, offset);
				m_monitor_range_limits[i] = new MonitorRangeLimitsData(m_data, offset);
				m_color_point[i] = new ColorPointData(m_data, offset);
				m_monitor_standard_timing[i] = new MonitorStandardTimingData(m_data, offset);
				m_manufacturer_specified[i] = new ManufacturerSpecifiedData(m_data, offset);
			}
		}

		public ArrayListByte RawData
		{
			get
			{
				// Reading this property writes byte 0x7f as a side effect, so Checksum and
				// IsChecksumOk agree with the data afterwards.
				byte cs = 0;
				for (int i = 0; i < 0x7f; i++)
					cs += m_data[i];
				// Example: if bytes 0 to 0x7e add up to 0x34 modulo 256, byte 0x7f becomes 0xCC,
				// making the total of all 128 bytes zero. When the sum is already 0, the cast
				// turns 0x100 into 0.
				m_data[0x7f] = (byte)(0x100 - cs);;

				return (ArrayListByte)m_data.Clone();
			}
		}

  		public string ManufacturerName
		{
			get
			{
				char[] tmp = new char[3];
                // Each letter is 5 bits with 'A' as 1. Bits 6–2 of byte 8 hold the first letter.
                // Bits 1–0 of byte 8 with bits 7–5 of byte 9 hold the second, and bits 4–0 of byte
                // 9 hold the third.
                tmp[0] = (char)('A' + (((m_data[8] >> 2) & 0x1f) - 1));
				tmp[1] = (char)('A' + (((m_data[8] & 0x03) << 3 | m_data[9] >> 5) & 0x1f) - 1);
				tmp[2] = (char)('A' + ((m_data[9] & 0x1f) - 1));
				return new string(tmp);
			}
			set
			{
				byte[] tmp = new byte[3];

				if (value.Length != 3)
					throw new System.ArgumentException();

				for (int i = 0; i < 3; i++)
				{
					if (value[i] < 'A' || value[i] > 'Z')
						throw new System.ArgumentException();

					tmp[i] = (byte)(value[i] - 'A' + 1);
				}

				// Example: "ABC" gives the codes 1, 2 and 3, so byte 8 = 1<<2 | 2>>3 = 0x04 and
				// byte 9 = (2<<5 & 0xE0) | 3 = 0x43. Bit 7 of byte 8 is always cleared.
				m_data[8] = (byte)((tmp[0] << 2 & 0x7c) | ((tmp[1] >> 3) & 0x03));
				m_data[9] = (byte)((tmp[1] << 5 & 0xe0) | (tmp[2]));
			}
		}

        public ushort ProductCode
		{
			get
			{
				return (ushort)(m_data[10] | (m_data[11] << 8));
			}
			set
			{
				m_data[10] = (byte)(value & 0xff);
                m_data[11] = (byte)((value >> 8) & 0xff);
			}
		}

		public uint SerialNumber
		{
			get
			{
				// The value is little-endian over bytes 12 to 15, low byte first; ProductCode uses
				// the same order over bytes 10 and 11.
				uint tmp = m_data[12];
                tmp += (uint)(m_data[13] << 8);
                tmp += (uint)(m_data[14] << 16);
                tmp += (uint)(m_data[15] << 24);
				return tmp;
			}
			set
			{
				m_data[12] = (byte)(value & 0xff);
                m_data[13] = (byte)((value >> 8) & 0xff);
                m_data[14] = (byte)((value >> 16) & 0xff);
                m_data[15] = (byte)((value >> 24) & 0xff);
			}
		}

		public byte ManufactureWeek
		{
			get
			{
				return m_data[16];
			}
			set
			{
				if (value > 53)
					throw new System.ArgumentException();

                m_data[16] = value;
			}
		}

		public ushort ManufactureYear
		{
			get
			{
				// The byte counts years from 1990, so 0 to 255 covers 1990 to 2245, the range the
				// setter accepts. Example: 2005 stores 15.
				return (ushort)(m_data[17] + 1990);
			}
			set
			{
				if (value < 1990 || value > 2245)
					throw new System.ArgumentException();

                m_data[17] = (byte)(value - 1990);
			}
		}

		public byte Version
		{
			get
			{
				return m_data[18];
			}
			set
			{
				m_data[18] = value;
			}
		}

		public byte Revision
		{
			get
			{
				return m_data[19];
			}
			set
			{
				m_data[19] = value;
			}
		}

		public VideoInputDefinitionData VideoInputDefinition
		{
			get
			{
				return m_video_input_definition;
			}
		}

		public byte MaxHorizontalImageSize
		{
			get
			{
				return m_data[21];
			}
			set
			{
				m_data[21] = value;
			}
		}

		public byte MaxVerticalImageSize
		{
			get
			{
				return m_data[22];
			}
			set
			{
				m_data[22] = value;
			}
		}

		public double DisplayTransferCharacteristic
		{
			get
			{
				if (m_data[23] == 0xff) // defined in an extension block
					return double.MaxValue;
				else
					return (m_data[23] + 100.0) / 100.0;
			}
			set
			{
				if (value == double.MaxValue)
				{
					m_data[23] = 0xff;
					return;
				}

				// Stored as gamma × 100 − 100, rounded. Example: 2.2 gives 120; 3.54 gives 254.
				if (value < 1.0 || value > 3.54)
					throw new System.ArgumentException();

				m_data[23] = (byte)Math.Round((value * 100) - 100.0);
			}
		}

		public FeatureSupportData FeatureSupport
		{
			get
			{
				return m_feature_support;
			}
		}

		/// <summary>
		/// Turns a fixed-point fraction into a double, where bit i counts as 0.5^(length − i), so
		/// the smallest step is 2^-length.
		/// </summary>
		private double BinaryFraction2Double(UInt16 val, byte length)
		{
			// Example with length 10: 655 (0x28F) gives 655/1024 ≈ 0.6396.
			double ret = 0.0;
			for (int i = length - 1; i >= 0; i--)
			{
				if ((val & (1 << i)) != 0)
				{
					ret = ret + Math.Pow(0.5, length - i);
				}
			}
			return ret;
		}

		private UInt16 Double2BinaryFraction(double val, byte length)
		{
			// A value of exactly 1.0 passes this check but can only be stored as the sum of all
			// bits, just below 1.0.
			if (val > 1.0)
				throw new System.ArgumentException();

			// Bits are taken greedily from the highest, so the result is val × 2^length rounded
			// down. Example: 0.64 with length 10 gives 655, and negative values give 0.
			double remain = val;
			int ret = 0;
			for (int i = length - 1; i >= 0; i--)
			{
				if (remain >= Math.Pow(0.5, length - i))
				{
					remain = remain - Math.Pow(0.5, length - i);
					ret |= 1 << i;
				}
			}
			return (UInt16)ret;
		}

		public double RedX
		{
			get
			{
				// Each chromaticity value has 10 bits: the high 8 in its own byte (0x1b to 0x22)
				// and the low 2 in a bit pair of 0x19 for red and green or of 0x1a for blue and
				// white.
				return BinaryFraction2Double((UInt16)((m_data[0x1b] << 2) | ((m_data[0x19] >> 6) & 0x03)), 10);
			}
			set
			{
				UInt16 tmp = Double2BinaryFraction(value, 10);
				// Example: 0.64 becomes 655 = 0x28F, so byte 0x1b gets 0xA3 and bits 7–6 of 0x19
				// get 3. The mask 0x3f keeps the pairs used by RedY, GreenX and GreenY.
				m_data[0x1b] = (byte)((tmp >> 2) & 0xff);
				int val = m_data[0x19] & 0x3f;
				m_data[0x19] = (byte)(val | ((tmp & 0x03) << 6));
			}
		}

		public double RedY
		{
			get
			{
				return BinaryFraction2Double((UInt16)((m_data[0x1c] << 2) | ((m_data[0x19] >> 4) & 0x03)), 10);
			}
			set
			{
				UInt16 tmp = Double2BinaryFraction(value, 10);
				m_data[0x1c] = (byte)((tmp >> 2) & 0xff);
				int val = m_data[0x19] & 0xcf;
				m_data[0x19] = (byte)(val | ((tmp & 0x03) << 4));
			}
		}

		public double GreenX
		{
			get
			{
				return BinaryFraction2Double((UInt16)((m_data[0x1d] << 2) | ((m_data[0x19] >> 2) & 0x03)), 10);
			}
			set
			{
				UInt16 tmp = Double2BinaryFraction(value, 10);
				m_data[0x1d] = (byte)((tmp >> 2) & 0xff);
				int val = m_data[0x19] & 0xf3;
				m_data[0x19] = (byte)(val | ((tmp & 0x03) << 2));
			}
		}

		public double GreenY
		{
			get
			{
				return BinaryFraction2Double((UInt16)((m_data[0x1e] << 2) | (m_data[0x19] & 0x03)), 10);
			}
			set
			{
				UInt16 tmp = Double2BinaryFraction(value, 10);
				m_data[0x1e] = (byte)((tmp >> 2) & 0xff);
				int val = m_data[0x19] & 0xfc;
				m_data[0x19] = (byte)(val | ((tmp & 0x03)));
			}
		}

		public double BlueX
		{
			get
			{
				return BinaryFraction2Double((UInt16)((m_data[0x1f] << 2) | ((m_data[0x1a] >> 6) & 0x03)), 10);
			}
			set
			{
				UInt16 tmp = Double2BinaryFraction(value, 10);
				m_data[0x1f] = (byte)((tmp >> 2) & 0xff);
				int val = m_data[0x1a] & 0x3f;
				m_data[0x1a] = (byte)(val | ((tmp & 0x03) << 6));
			}
		}

		public double BlueY
		{
			get
			{
				return BinaryFraction2Double((UInt16)((m_data[0x20] << 2) | ((m_data[0x1a] >> 4) & 0x03)), 10);
			}
			set
			{
				UInt16 tmp = Double2BinaryFraction(value, 10);
				m_data[0x20] = (byte)((tmp >> 2) & 0xff);
				int val = m_data[0x1a] & 0xcf;
				m_data[0x1a] = (byte)(val | ((tmp & 0x03) << 4));
			}
		}

		public double WhiteX
		{
			get
			{
				return BinaryFraction2Double((UInt16)((m_data[0x21] << 2) | ((m_data[0x1a] >> 2) & 0x03)), 10);
			}
			set
			{
				UInt16 tmp = Double2BinaryFraction(value, 10);
				m_data[0x21] = (byte)((tmp >> 2) & 0xff);
				int val = m_data[0x1a] & 0xf3;
				m_data[0x1a] = (byte)(val | ((tmp & 0x03) << 2));
			}
		}

		public double WhiteY
		{
			get
			{
				return BinaryFraction2Double((UInt16)((m_data[0x22] << 2) | ((m_data[0x1a] >> 0) & 0x03)), 10);
			}
			set
			{
				UInt16 tmp = Double2BinaryFraction(value, 10);
				m_data[0x22] = (byte)((tmp >> 2) & 0xff);
				int val = m_data[0x1a] & 0xfc;
				m_data[0x1a] = (byte)(val | ((tmp & 0x03) << 0));
			}
		}

		public EstablishedTimingsData EstablishedTimings
		{
			get { return m_established_timings; }
		}

        public StandardTimingsData[] StandardTimings
        {
            get { return m_standard_timings; }
        }

        public DetailedTimingData[] DetailedTiming
		{
			get { return m_detailed_timing; }
		}

		public MonitorDetailsStringData[] MonitorDetailsString
		{
			get { return m_monitor_details_string; }
		}

		public MonitorRangeLimitsData[] MonitorRangeLimits
		{
			get { return m_monitor_range_limits; }
		}

		public ColorPointData[] ColorPoint
		{
			get { return m_color_point; }
		}

		public MonitorStandardTimingData[] MonitorStandardTiming
		{
			get { return m_monitor_standard_timing; }
		}

		public ManufacturerSpecifiedData[] ManufacturerSpecified
		{
			get { return m_manufacturer_specified; }
		}

		/// <summary>
		/// Changing byte 0x7e alters the checksum, which RawData recomputes.
		/// </summary>
		public byte ExtensionFlag
		{
			get { return m_data[0x7e]; }
			set { m_data[0x7e] = value; }
		}

		public byte Checksum
		{
			// Returns the value last computed by RawData or read in, so it can lag behind later
			// edits.
			get { return m_data[0x7f]; }
		}

		public bool IsChecksumOk
		{
			get
			{
        		// Byte addition wraps modulo 256. The block passes when all 128 bytes sum to 0,
        		// which holds right after RawData has been read.
        		byte sum = 0;
		        for (int j = 0; j < 0x80; j++)
                	sum += m_data[j];
        		return sum == 0;
			}
		}
	}
}
