/*
 * Decodes and encodes the video input byte at 0x14 of a shared byte list, one bit or bit pair per
 * property. Every setter goes through SetBit, so the bits it does not touch are kept.
 */
using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
	public struct VideoInputDefinitionData
	{
		public enum AnalogDigitalSignalLevelEnum { ANALOG, DIGITAL};
		public enum SignalLevelStandardEnum { LEVEL_0700_0300, LEVEL_0714_0286, LEVEL_1000_0400, LEVEL_0700_000};

		private ArrayListByte m_data;

		public VideoInputDefinitionData(ArrayListByte data)
		{
			m_data = data;
		}

		private void SetBit(int byte_index, int bit_index, bool val)
		{
			// Reads the byte, sets or clears one bit and writes it back. Example: byte 0x80 with
			// bit 3 set becomes 0x88.
			int b = m_data[byte_index];
			if (val)
				b |= 1 << bit_index;
			else
				b &= ~(1 << bit_index);
			m_data[byte_index] = (byte)b;
		}

		public AnalogDigitalSignalLevelEnum AnalogDigitalSignalLevel
		{
			get
			{
				if ((m_data[0x14] & 0x80) == 0x80)
					return AnalogDigitalSignalLevelEnum.DIGITAL;
				else
					return AnalogDigitalSignalLevelEnum.ANALOG;
			}
			set
			{
				SetBit(0x14, 7, value == AnalogDigitalSignalLevelEnum.DIGITAL);
			}
		}

		public SignalLevelStandardEnum SignalLevelStandard
		{
			get
			{
				// Bits 6–5 give the enum index. Example: LEVEL_1000_0400 (2) sets bit 6 and clears
				// bit 5.
				return (SignalLevelStandardEnum)((m_data[0x14] >> 5) & 0x03);
			}
			set
			{
				byte tmp = (byte)((int)value);
				SetBit(0x14, 6, (tmp & 0x02) == 0x02);
				SetBit(0x14, 5, (tmp & 0x01) == 0x01);
			}
		}

		public bool Setup
		{
			get
			{
				return (m_data[0x14] & 0x10) == 0x10;
			}
			set
			{
				SetBit(0x14, 4, value);
			}
		}

		public bool SeparateSync
		{
			get { return (m_data[0x14] & 0x08) == 0x08; }
			set { SetBit(0x14, 3, value); }
		}

		public bool CompositeSync
		{
			get { return (m_data[0x14] & 0x04) == 0x04; }
			set { SetBit(0x14, 2, value); }
		}

		public bool GreenSync
		{
			get { return (m_data[0x14] & 0x02) == 0x02; }
			set { SetBit(0x14, 1, value); }
		}

		public bool VerticalSync
		{
			get	{ return (m_data[0x14] & 0x01) == 0x01; }
			set	{ SetBit(0x14, 0, value); }
		}

		public bool VesaDFP
		{
			// Uses the same bit 0 as VerticalSync, so setting either property changes what the
			// other reads.
			get	{ return (m_data[0x14] & 0x01) == 0x01; }
			set	{ SetBit(0x14, 0, value); }
		}
	}
}
