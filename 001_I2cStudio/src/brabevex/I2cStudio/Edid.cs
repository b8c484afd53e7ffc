/*
 * Pulls an EDID block out of a traced I2C message and prints it as text. InterpretData walks the
 * parsed parts in order, keeping the offset set by the last write to 0x50, and copies the first
 * 128 bytes of the first read that follows a write of offset 0. Decode wraps that copy in a
 * VesaData view and appends one line per header field, then one entry per descriptor through
 * DecodeDescriptor, then the extension count and checksum. The static tables turn enum values into
 * text, so their order must follow the enums they are indexed by.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
	/// <summary>
	/// Decodes the EDID block a display hands out at I2C address 0x50: the parts of one complete
	/// traced message are searched for a write that sets the offset to 0 and a read of at least 128
	/// bytes after it; the first 128 bytes of that read are decoded field by field.
	/// </summary>
	public class Edid
	{
		private static readonly I2cAddress m_edid_address = new I2cAddress(0x50, false);

		/// <summary>
		/// Indexed by (int)EstablishedTimingsData.TimingEnum, so its 17 entries must stay in the
		/// enum's order; entry 16 is TIMING_1152x870_75.
		/// </summary>
		private static readonly string[] m_established_timings = {
			"720x400 @ 70 Hz", "720x400 @ 88 Hz", "640x480 @ 60 Hz", "640x480 @ 67 Hz",
			"640x480 @ 72 Hz", "640x480 @ 75 Hz", "800x600 @ 56 Hz", "800x600 @ 60 Hz",
			"800x600 @ 72 Hz", "800x600 @ 75 Hz", "832x624 @ 75 Hz", "1024x768 @ 87 Hz interlaced",
			"1024x768 @ 60 Hz", "1024x768 @ 70 Hz", "1024x768 @ 75 Hz", "1280x1024 @ 75 Hz",
			"1152x870 @ 75 Hz" };

		/// <summary>
		/// Indexed by the signal-level enum cast to int in Decode, so the order must match that
		/// enum.
		/// </summary>
		private static readonly string[] m_signal_levels = { "0.700/0.300 V", "0.714/0.286 V", "1.000/0.400 V", "0.700/0.000 V" };
		/// <summary>
		/// Same order as FeatureSupportData.DisplayTypeEnum, whose value is the two-bit field.
		/// </summary>
		private static readonly string[] m_display_types = { "monochrome", "RGB colour", "non-RGB colour", "undefined" };
		/// <summary>
		/// Same order as DetailedTimingData.SyncTypeEnum.
		/// </summary>
		private static readonly string[] m_sync_types = { "analog composite", "bipolar analog composite", "digital composite", "digital separate" };

		public static string DeviceDescription
		{
			get { return "EDID (VESA E-EDID 1.3 block of a display, I2C address 0x50)"; }
		}

		/// <summary>
		/// data holds the parsed parts of one complete message (ParsedTraceData, or
		/// ParsedTraceDataError, which is skipped). Only parts addressed to 0x50 (7 bit) with their
		/// address acknowledged count: a TX part sets the offset to its first data byte, and an RX
		/// part read from offset 0 with at least 128 bytes gives the block. Without one, a single
		/// line says so.
		/// </summary>
		public void InterpretData(ArrayList data, RichTextBox result)
		{
			ArrayListByte block = null;
			// -1 stands for an unknown offset: none written yet, or already used up by a read.
			int offset = -1;

			foreach (object part in data)
			{
				ParsedTraceData ptd = part as ParsedTraceData;
				if (ptd == null ||
					ptd.i2c_address_status != ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK ||
					ptd.i2c_address != m_edid_address)
					continue;

				if (ptd.data_direction == ParsedTraceData.DataDirection.DIRECTION_TX)
				{
					// A write with no data bytes leaves the offset unknown, so a read after it is
					// not taken.
					offset = ptd.data.Count > 0 ? ptd.data[0] : -1;
				}
				else if (ptd.data_direction == ParsedTraceData.DataDirection.DIRECTION_RX)
				{
					// The display's pointer moves on with each byte read, so a later read no longer
					// starts at the offset written.
					if (offset == 0 && ptd.data.Count >= 128)
					{
						block = new ArrayListByte();
						for (int i = 0; i < 128; i++)
							block.Add(ptd.data[i]);
						// The first read that qualifies wins; any later parts of the message are
						// not looked at.
						break;
					}
					// Any read that does not qualify still uses up the offset. Example: write
					// 0x00, read 8 bytes, read 128 bytes; the second read is not taken, since
					// offset is -1 by then.
					offset = -1;
				}
			}

			if (block == null)
			{
				// Setting SelectedText inserts at the box's current selection, so output adds to
				// what is there instead of replacing it.
				result.SelectedText = "No complete EDID block: this message holds no read of 128 bytes from offset 0 at I2C address 0x50.\n";
				return;
			}

			result.SelectedText = Decode(block);
		}

		/// <summary>
		/// Invariant culture keeps a point as the decimal separator whatever the machine's locale.
		/// </summary>
		private static string F(double value, string format)
		{
			return value.ToString(format, CultureInfo.InvariantCulture);
		}

		private static string YesNo(bool value)
		{
			return value ? "yes" : "no";
		}

		private static string Gamma(double value)
		{
			// 0xFF in the gamma byte reads as double.MaxValue.
			if (value == double.MaxValue)
				return "defined in an extension block";
			return F(value, "0.00");
		}

		/// <summary>
		/// Integer division truncates. Example: 1920 at 16:9 gives 1920 × 9 / 16 = 1080, and 1280
		/// at 5:4 gives 1024.
		/// </summary>
		private static string StandardTiming(StandardTimingsData t)
		{
			// Vertical lines follow from the horizontal pixels and the aspect ratio, in the order
			// of ImageAspectRatioEnum: 16:10, 4:3, 5:4, 16:9.
			int[] num = { 10, 3, 4, 9 };
			int[] den = { 16, 4, 5, 16 };
			int ratio = (int)t.ImageAspectRatio;
			return string.Format("{0}x{1} @ {2} Hz", t.HorizontalActivePixels,
				t.HorizontalActivePixels * num[ratio] / den[ratio], t.RefreshRate);
		}

		/// <summary>
		/// Only the slots whose FieldUsed holds are listed; with none in use the text is "none".
		/// </summary>
		private static string StandardTimings(StandardTimingsData[] timings)
		{
			ArrayList used = new ArrayList();
			foreach (StandardTimingsData t in timings)
				if (t.FieldUsed)
					used.Add(StandardTiming(t));
			return used.Count == 0 ? "none" : string.Join(", ", (string[])used.ToArray(typeof(string)));
		}

		private static string Hex(byte[] bytes)
		{
			// BitConverter gives upper-case pairs joined by dashes; the header check below
			// compares against that exact spaced form.
			return BitConverter.ToString(bytes).Replace('-', ' ');
		}

		private static string Decode(ArrayListByte block)
		{
			StringBuilder sb = new StringBuilder();
			VesaData vesa = new VesaData(block);

			byte[] header = new byte[8];
			for (int i = 0; i < 8; i++)
				header[i] = block[i];
			// Only the fixed eight-byte pattern counts as valid; any other header is still printed
			// and decoding goes on.
			bool header_ok = Hex(header) == "00 FF FF FF FF FF FF 00";
			sb.AppendFormat("Header: {0} ({1})\n", Hex(header), header_ok ? "valid" : "invalid");
			sb.AppendFormat("Manufacturer: {0}, product code 0x{1:X4}, serial number {2}\n",
				vesa.ManufacturerName, vesa.ProductCode, vesa.SerialNumber);
			sb.AppendFormat("Manufactured: week {0} of {1}\n", vesa.ManufactureWeek, vesa.ManufactureYear);
			sb.AppendFormat("EDID version: {0}.{1}\n", vesa.Version, vesa.Revision);

			VideoInputDefinitionData video = vesa.VideoInputDefinition;
			// Digital and analog inputs use the byte's bits differently, so only the fields of the
			// chosen kind are printed.
			if (video.AnalogDigitalSignalLevel == VideoInputDefinitionData.AnalogDigitalSignalLevelEnum.DIGITAL)
				sb.AppendFormat("Video input: digital, VESA DFP 1.x compatible: {0}\n", YesNo(video.VesaDFP));
			else
				sb.AppendFormat("Video input: analog, signal level {0}, setup: {1}, separate sync: {2}, composite sync: {3}, sync on green: {4}, serrated V sync: {5}\n",
					m_signal_levels[(int)video.SignalLevelStandard], YesNo(video.Setup), YesNo(video.SeparateSync),
					YesNo(video.CompositeSync), YesNo(video.GreenSync), YesNo(video.VerticalSync));

			sb.AppendFormat("Maximum image size: {0} x {1} cm\n", vesa.MaxHorizontalImageSize, vesa.MaxVerticalImageSize);
			sb.AppendFormat("Gamma: {0}\n", Gamma(vesa.DisplayTransferCharacteristic));

			FeatureSupportData features = vesa.FeatureSupport;
			sb.AppendFormat("Features: standby: {0}, suspend: {1}, active off: {2}, display type: {3}, sRGB default colour space: {4}, preferred timing mode: {5}, default GTF: {6}\n",
				YesNo(features.Standby), YesNo(features.Suspend), YesNo(features.ActiveOff),
				m_display_types[(int)features.DisplayType], YesNo(features.StandardDefaultColorSpace),
				YesNo(features.PreferredTimingMode), YesNo(features.DefaultGTF));

			sb.AppendFormat("Chromaticity: red x {0} y {1}, green x {2} y {3}, blue x {4} y {5}, white x {6} y {7}\n",
				F(vesa.RedX, "0.000"), F(vesa.RedY, "0.000"), F(vesa.GreenX, "0.000"), F(vesa.GreenY, "0.000"),
				F(vesa.BlueX, "0.000"), F(vesa.BlueY, "0.000"), F(vesa.WhiteX, "0.000"), F(vesa.WhiteY, "0.000"));

			ArrayList established = new ArrayList();
			// Enum.GetValues returns the values sorted, so the timings appear in bit order.
			foreach (EstablishedTimingsData.TimingEnum t in Enum.GetValues(typeof(EstablishedTimingsData.TimingEnum)))
				if (vesa.EstablishedTimings[t])
					established.Add(m_established_timings[(int)t]);
			// The seven manufacturer flags are shown as one hex mask, e.g. 0x01 when only bit 0 is
			// set.
			if (vesa.EstablishedTimings.ManufacturerTimings != 0)
				established.Add(string.Format("manufacturer's timings 0x{0:X2}", vesa.EstablishedTimings.ManufacturerTimings));
			sb.AppendFormat("Established timings: {0}\n",
				established.Count == 0 ? "none" : string.Join(", ", (string[])established.ToArray(typeof(string))));
			sb.AppendFormat("Standard timings: {0}\n", StandardTimings(vesa.StandardTimings));

			// Each of the four 18-byte descriptors gets its label, then the line or lines that
			// DecodeDescriptor appends.
			for (int i = 0; i < 4; i++)
			{
				sb.AppendFormat("Descriptor {0}: ", i + 1);
				DecodeDescriptor(vesa, i, sb);
			}

			sb.AppendFormat("Extension blocks: {0}\n", vesa.ExtensionFlag);
			// IsChecksumOk decides the label; the stored byte is shown either way.
			sb.AppendFormat("Checksum: 0x{0:X2} ({1})\n", vesa.Checksum, vesa.IsChecksumOk ? "valid" : "invalid");
			return sb.ToString();
		}

		/// <summary>
		/// The views are tried in a fixed order and the first whose FieldUsed holds decides how the
		/// descriptor is printed. Bytes that no view claims fall through to "unused".
		/// </summary>
		private static void DecodeDescriptor(VesaData vesa, int i, StringBuilder sb)
		{
			// A non-zero pixel clock makes it a detailed timing; otherwise the tag at offset 3 tells
			// the kind of display descriptor.
			if (vesa.DetailedTiming[i].FieldUsed)
			{
				DetailedTimingData t = vesa.DetailedTiming[i];
				// PixelClock is in kHz, so dividing by 1000 gives MHz; 108000 prints as "108.00".
				sb.AppendFormat("detailed timing, pixel clock {0} MHz\n", F(t.PixelClock / 1000.0, "0.00"));
				sb.AppendFormat("  horizontal: {0} active, {1} blanking, sync offset {2}, sync width {3}, image size {4} mm, border {5}\n",
					t.HorizontalActive, t.HorizontalBlanking, t.HorizontalSyncOffset, t.HorizontalSyncPulseWidth,
					t.HorizontalImageSize, t.HorizontalBorder);
				sb.AppendFormat("  vertical: {0} active, {1} blanking, sync offset {2}, sync width {3}, image size {4} mm, border {5}\n",
					t.VerticalActive, t.VerticalBlanking, t.VerticalSyncOffset, t.VerticalSyncPulseWidth,
					t.VerticalImageSize, t.VerticalBorder);
				// The enum name is lower-cased with spaces, e.g. FIELD_SEQUENTIAL_RIGHT reads
				// "field sequential right".
				sb.AppendFormat("  interlaced: {0}, stereo: {1}, sync: {2}, ", YesNo(t.Interlaced),
					t.Stereo.ToString().ToLower().Replace('_', ' '), m_sync_types[(int)t.SyncType]);
				// The meaning of the two sync bits depends on the sync type.
				if (t.SyncType == DetailedTimingData.SyncTypeEnum.DIGITAL_SEPARATE)
					sb.AppendFormat("V sync {0}, H sync {1}\n", t.VerticalSyncPositive ? "+" : "-", t.HorizontalSyncPositive ? "+" : "-");
				else if (t.SyncType == DetailedTimingData.SyncTypeEnum.DIGITAL_COMPOSITE)
					sb.AppendFormat("serrations: {0}, H sync {1}\n", YesNo(t.Serrations), t.HorizontalSyncPositive ? "+" : "-");
				else
					sb.AppendFormat("serrations: {0}, sync on {1}\n", YesNo(t.Serrations), t.SyncOnRgb ? "RGB" : "green");
			}
			else if (vesa.MonitorDetailsString[i].FieldUsed)
			{
				MonitorDetailsStringData s = vesa.MonitorDetailsString[i];
				// Any data type other than name or serial number is printed as plain text.
				string kind = s.DataType == MonitorDetailsStringData.DataTypeEnum.NAME ? "monitor name" :
					s.DataType == MonitorDetailsStringData.DataTypeEnum.SERIAL_NUMBER ? "monitor serial number" : "text";
				// TrimEnd drops trailing white space, such as a line feed and padding spaces, from
				// inside the quotes.
				sb.AppendFormat("{0} \"{1}\"\n", kind, s.Data.TrimEnd());
			}
			else if (vesa.MonitorRangeLimits[i].FieldUsed)
			{
				MonitorRangeLimitsData r = vesa.MonitorRangeLimits[i];
				sb.AppendFormat("monitor range limits, vertical {0}-{1} Hz, horizontal {2}-{3} kHz, maximum pixel clock {4} MHz",
					r.MinimumVerticalRate, r.MaximumVerticalRate, r.MinimumHorizontalRate, r.MaximumHorizontalRate,
					r.MaximumPixelClock);
				// The GTF bytes hold the start frequency / 2 kHz, C × 2 and J × 2.
				if (r.SecondaryGTF)
					sb.AppendFormat(", secondary GTF: start frequency {0} kHz, C {1}, M {2}, K {3}, J {4}",
						r.StartFrequency * 2, F(r.C / 2.0, "0.#"), r.M, r.K, F(r.J / 2.0, "0.#"));
				sb.Append("\n");
			}
			else if (vesa.ColorPoint[i].FieldUsed)
			{
				ColorPointData c = vesa.ColorPoint[i];
				sb.Append("colour point");
				// Each white point is printed only when its index is non-zero, so a colour point
				// with both unused prints just its label.
				if (c.WhitePointIndex1 != 0)
					sb.AppendFormat(", white point {0}: x {1} y {2}, gamma {3}", c.WhitePointIndex1,
						F(c.WhiteX1, "0.000"), F(c.WhiteY1, "0.000"), Gamma(c.Gamma1));
				if (c.WhitePointIndex2 != 0)
					sb.AppendFormat(", white point {0}: x {1} y {2}, gamma {3}", c.WhitePointIndex2,
						F(c.WhiteX2, "0.000"), F(c.WhiteY2, "0.000"), Gamma(c.Gamma2));
				sb.Append("\n");
			}
			else if (vesa.MonitorStandardTiming[i].FieldUsed)
			{
				sb.AppendFormat("standard timings: {0}\n", StandardTimings(vesa.MonitorStandardTiming[i].StandardTiming));
			}
			else if (vesa.ManufacturerSpecified[i].FieldUsed)
			{
				ManufacturerSpecifiedData m = vesa.ManufacturerSpecified[i];
				// The tag and the raw data bytes are shown as hex, since their meaning is left to
				// the maker.
				sb.AppendFormat("manufacturer data, tag 0x{0:X2}: {1}\n", m.Type, Hex(m.Data));
			}
			else
			{
				// Reached when neither a pixel clock nor any known tag is found.
				sb.Append("unused\n");
			}
		}
	}
}
