/*
 * Checks EDID decoding. Trace messages shaped like an EDID read, a write of offset 0 to 0x50
 * followed by a read, go through Edid.InterpretData or the PlugIn, and the text they write into a
 * RichTextBox is compared with the expected lines. Part, Tx, Rx and EdidRead build those messages
 * from plain byte arrays. The VesaData tests set fields, take RawData, check chosen bytes against
 * the EDID layout and parse the bytes back; Kinds shows which view claims each of the four
 * descriptor slots. A message lacking a complete 128-byte read from offset 0 gets only the NoBlock
 * line.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using brabevex.I2cApi.DotNet;
using brabevex.I2cStudio;
using Xunit;

public class EdidTests
{
	// An EDID 1.3 block: 1280x1024 detailed timing, range limits, name and serial descriptors.
	const string Block =
		"00 FF FF FF FF FF FF 00 04 43 34 12 04 03 02 01 " +
		"0C 0F 01 03 0E 22 1B 78 EA EE 91 A3 54 4C 99 26 " +
		"0F 50 54 21 08 00 81 80 D1 C0 01 01 01 01 01 01 " +
		"01 01 01 01 01 01 30 2A 00 98 51 00 2A 40 30 70 " +
		"13 00 78 2D 11 00 00 1E 00 00 00 FD 00 38 4B 1E " +
		"51 0E 00 0A 20 20 20 20 20 20 00 00 00 FC 00 54 " +
		"45 53 54 20 4D 4F 4E 49 54 4F 52 0A 00 00 00 FF " +
		"00 53 4E 31 32 33 34 35 0A 20 20 20 20 20 00 D6";

	const string NoBlock = "No complete EDID block: this message holds no read of 128 bytes from offset 0 at I2C address 0x50.\n";

	static byte[] Bytes(string hex)
	{
		// Expects two-digit hex bytes separated by single spaces, as in Block; an empty or non-hex
		// token makes Convert.ToByte throw.
		string[] s = hex.Split(' ');
		byte[] b = new byte[s.Length];
		for (int i = 0; i < s.Length; i++)
			b[i] = Convert.ToByte(s[i], 16);
		return b;
	}

	// One part as the trace parser hands it: 7-bit address, start/stop, data bytes; on a read the
	// master NACKs the last byte.
	static ParsedTraceData Part(ushort address, ParsedTraceData.DataDirection dir, bool stop, byte[] bytes,
		ParsedTraceData.I2cAddressStatus status = ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK)
	{
		ParsedTraceData p = new ParsedTraceData();
		p.i2c_address = new I2cAddress(address, false);
		p.i2c_address_status = status;
		p.data_direction = dir;
		p.start_cond = true;
		p.stop_cond = stop;
		p.first_data_byte_index = 2;
		p.speed = ParsedTraceData.BusSpeed.FULL_SPEED;
		p.data = new ArrayListByte();
		p.data.ByteArray = bytes;
		p.nack_pos = new ArrayListByte();
		// The NACK position is the index of the last data byte and is set only for reads of at
		// least one byte; writes keep an empty list.
		if (dir == ParsedTraceData.DataDirection.DIRECTION_RX && bytes.Length > 0)
			p.nack_pos.Add((byte)(bytes.Length - 1));
		return p;
	}

	static ParsedTraceData Tx(byte offset, ushort address = 0x50)
	{
		return Part(address, ParsedTraceData.DataDirection.DIRECTION_TX, false, new byte[] { offset });
	}

	static ParsedTraceData Rx(byte[] bytes, ushort address = 0x50)
	{
		return Part(address, ParsedTraceData.DataDirection.DIRECTION_RX, true, bytes);
	}

	// The complete message of an EDID read: write offset 0, repeated start, read, stop.
	static ArrayList EdidRead(byte[] block)
	{
		// The offset write has no STOP and the read has one, which is the shape of a
		// repeated-start read.
		return new ArrayList { Tx(0x00), Rx(block) };
	}

	static string Interpret(ArrayList data)
	{
		// The RichTextBox only collects the text and is disposed once its Text is taken.
		using (RichTextBox rtb = new RichTextBox())
		{
			new Edid().InterpretData(data, rtb);
			return rtb.Text;
		}
	}

	[Fact]
	public void EdidDecodesTheBlockReadFromTheDisplay()
	{
		string text = Interpret(EdidRead(Bytes(Block)));
		Assert.Equal(
			"Header: 00 FF FF FF FF FF FF 00 (valid)\n" +
			"Manufacturer: ABC, product code 0x1234, serial number 16909060\n" +
			"Manufactured: week 12 of 2005\n" +
			"EDID version: 1.3\n" +
			"Video input: analog, signal level 0.700/0.300 V, setup: no, separate sync: yes, composite sync: yes, sync on green: yes, serrated V sync: no\n" +
			"Maximum image size: 34 x 27 cm\n" +
			"Gamma: 2.20\n" +
			"Features: standby: yes, suspend: yes, active off: yes, display type: RGB colour, sRGB default colour space: no, preferred timing mode: yes, default GTF: no\n" +
			"Chromaticity: red x 0.640 y 0.330, green x 0.300 y 0.600, blue x 0.150 y 0.060, white x 0.313 y 0.329\n" +
			"Established timings: 640x480 @ 60 Hz, 800x600 @ 60 Hz, 1024x768 @ 60 Hz\n" +
			"Standard timings: 1280x1024 @ 60 Hz, 1920x1080 @ 60 Hz\n" +
			"Descriptor 1: detailed timing, pixel clock 108.00 MHz\n" +
			"  horizontal: 1280 active, 408 blanking, sync offset 48, sync width 112, image size 376 mm, border 0\n" +
			"  vertical: 1024 active, 42 blanking, sync offset 1, sync width 3, image size 301 mm, border 0\n" +
			"  interlaced: no, stereo: none, sync: digital separate, V sync +, H sync +\n" +
			"Descriptor 2: monitor range limits, vertical 56-75 Hz, horizontal 30-81 kHz, maximum pixel clock 140 MHz\n" +
			"Descriptor 3: monitor name \"TEST MONITOR\"\n" +
			"Descriptor 4: monitor serial number \"SN12345\"\n" +
			"Extension blocks: 0\n" +
			"Checksum: 0xD6 (valid)\n", text);

		// A longer read (with the extension block) decodes its first 128 bytes; a broken header
		// and checksum are named.
		byte[] bad = new byte[256];
		// Byte 1 of the header is broken while the stored checksum stays 0xD6, so both the header
		// and the checksum are reported invalid. The leading ParsedTraceDataError part does not
		// stop the decoding.
		Bytes(Block).CopyTo(bad, 0);
		bad[1] = 0xFE;
		text = Interpret(new ArrayList { new ParsedTraceDataError(), Tx(0x00), Rx(bad) });
		Assert.StartsWith("Header: 00 FE FF FF FF FF FF 00 (invalid)\n", text);
		Assert.EndsWith("Checksum: 0xD6 (invalid)\n", text);
	}

	[Fact]
	public void BlankBlockWithFieldsSetRoundTripsThroughRawData()
	{
		VesaData v = new VesaData();
		// A new VesaData starts with these defaults: manufacturer AAA, version 1.3, standard
		// timing 8 and descriptor 4 unused, and a checksum that does not hold yet.
		Assert.Equal("AAA", v.ManufacturerName);
		Assert.Equal(1, v.Version);
		Assert.Equal(3, v.Revision);
		Assert.False(v.StandardTimings[7].FieldUsed);
		Assert.False(v.DetailedTiming[3].FieldUsed);
		Assert.False(v.IsChecksumOk);

		v.ManufacturerName = "XYZ";
		v.ProductCode = 0xBEEF;
		v.SerialNumber = 0x12345678;
		v.ManufactureWeek = 40;
		v.ManufactureYear = 2020;
		VideoInputDefinitionData video = v.VideoInputDefinition;
		video.AnalogDigitalSignalLevel = VideoInputDefinitionData.AnalogDigitalSignalLevelEnum.DIGITAL;
		video.VesaDFP = true;
		v.MaxHorizontalImageSize = 60;
		v.DisplayTransferCharacteristic = 2.3;
		v.FeatureSupport.DisplayType = FeatureSupportData.DisplayTypeEnum.NON_RGB_COLOR;
		v.FeatureSupport.Standby = true;
		v.FeatureSupport.DefaultGTF = true;
		v.RedX = 0.6396484375;
		v.WhiteY = 0.3291015625;
		v.EstablishedTimings[EstablishedTimingsData.TimingEnum.TIMING_1152x870_75] = true;
		v.EstablishedTimings.ManufacturerTimings = 0x05;
		// 0x05 is taken, but 0x80 is refused with ArgumentException.
		Assert.Throws<ArgumentException>(() => v.EstablishedTimings.ManufacturerTimings = 0x80);
		v.StandardTimings[0].FieldUsed = true;
		v.StandardTimings[0].HorizontalActivePixels = 1600;
		v.StandardTimings[0].ImageAspectRatio = StandardTimingsData.ImageAspectRatioEnum.RATIO_4_3;
		v.StandardTimings[0].RefreshRate = 75;
		DetailedTimingData t = v.DetailedTiming[0];
		t.FieldUsed = true;
		t.PixelClock = 148500;
		t.HorizontalActive = 1920;
		t.HorizontalBlanking = 280;
		t.VerticalActive = 1080;
		t.VerticalBlanking = 45;
		t.HorizontalSyncOffset = 600;
		t.HorizontalSyncPulseWidth = 44;
		t.VerticalSyncOffset = 36;
		t.VerticalSyncPulseWidth = 5;
		t.HorizontalImageSize = 600;
		t.VerticalImageSize = 340;
		t.Stereo = DetailedTimingData.StereoEnum.INTERLEAVED_LEFT_EVEN;
		t.SyncType = DetailedTimingData.SyncTypeEnum.DIGITAL_SEPARATE;
		t.HorizontalSyncPositive = true;
		v.ExtensionFlag = 1;

		// The checks run on the bytes RawData returns: the 128 bytes sum to 0 modulo 256, which is
		// the rule an EDID checksum keeps.
		ArrayListByte raw = v.RawData;
		byte sum = 0;
		for (int i = 0; i < 128; i++)
			sum += raw[i];
		Assert.Equal(0, sum);
		Assert.True(v.IsChecksumOk);
		// EDID layout: gamma byte 0x17, feature byte 0x18, pixel clock LSB first, the 12-bit widths' high nibbles.
		Assert.Equal(130, raw[0x17]);
		Assert.Equal(0x91, raw[0x18]);
		// Worked bytes: 148500 kHz is 14850 in 10 kHz units, 0x3A02, stored 02 3A. 1920 (0x780)
		// and 280 (0x118) give 80, 18 and the nibble pair 71. 0x88 carries bits 9 and 8 of the
		// sync offset 600 and bits 5 and 4 of 36.
		Assert.Equal(new byte[] { 0x02, 0x3A, 0x80, 0x18, 0x71, 0x38, 0x2D, 0x40, 0x58, 0x2C, 0x45, 0x88 },
			new ArraySegment<byte>(raw.ByteArray, 0x36, 12));

		// Parsing the same bytes back must give every value set above. RedX and WhiteY are
		// 655/1024 and 337/1024, so the 10-bit chromaticity fields hold them exactly.
		VesaData p = new VesaData(raw);
		Assert.True(p.IsChecksumOk);
		Assert.Equal("XYZ", p.ManufacturerName);
		Assert.Equal(0xBEEF, p.ProductCode);
		Assert.Equal(0x12345678u, p.SerialNumber);
		Assert.Equal(40, p.ManufactureWeek);
		Assert.Equal(2020, p.ManufactureYear);
		Assert.Equal(VideoInputDefinitionData.AnalogDigitalSignalLevelEnum.DIGITAL, p.VideoInputDefinition.AnalogDigitalSignalLevel);
		Assert.True(p.VideoInputDefinition.VesaDFP);
		Assert.Equal(60, p.MaxHorizontalImageSize);
		Assert.Equal(2.3, p.DisplayTransferCharacteristic);
		Assert.Equal(FeatureSupportData.DisplayTypeEnum.NON_RGB_COLOR, p.FeatureSupport.DisplayType);
		Assert.True(p.FeatureSupport.Standby && p.FeatureSupport.DefaultGTF && !p.FeatureSupport.Suspend);
		Assert.Equal(0.6396484375, p.RedX);
		Assert.Equal(0.3291015625, p.WhiteY);
		Assert.True(p.EstablishedTimings[EstablishedTimingsData.TimingEnum.TIMING_1152x870_75]);
		Assert.False(p.EstablishedTimings[EstablishedTimingsData.TimingEnum.TIMING_1280x1024_75]);
		Assert.Equal(0x05, p.EstablishedTimings.ManufacturerTimings);
		Assert.True(p.StandardTimings[0].FieldUsed);
		Assert.Equal(1600, p.StandardTimings[0].HorizontalActivePixels);
		Assert.Equal(75, p.StandardTimings[0].RefreshRate);
		t = p.DetailedTiming[0];
		Assert.Equal(148500u, t.PixelClock);
		Assert.Equal(new int[] { 1920, 280, 1080, 45, 600, 44, 36, 5, 600, 340 }, new int[] {
			t.HorizontalActive, t.HorizontalBlanking, t.VerticalActive, t.VerticalBlanking, t.HorizontalSyncOffset,
			t.HorizontalSyncPulseWidth, t.VerticalSyncOffset, t.VerticalSyncPulseWidth, t.HorizontalImageSize, t.VerticalImageSize });
		Assert.Equal(DetailedTimingData.StereoEnum.INTERLEAVED_LEFT_EVEN, t.Stereo);
		Assert.Equal(DetailedTimingData.SyncTypeEnum.DIGITAL_SEPARATE, t.SyncType);
		// Only the flags set above come back true; vertical sync polarity and interlacing were
		// never set.
		Assert.True(t.HorizontalSyncPositive && !t.VerticalSyncPositive && !t.Interlaced);
		Assert.False(p.DetailedTiming[1].FieldUsed);
		Assert.Equal(1, p.ExtensionFlag);
	}

	// Which views see descriptor i as in use: Timing, String, Range limits, Colour point,
	// Monitor standard timings, manufacturer (X).
	static string Kinds(VesaData v, int i)
	{
		return (v.DetailedTiming[i].FieldUsed ? "T" : "") + (v.MonitorDetailsString[i].FieldUsed ? "S" : "") +
			(v.MonitorRangeLimits[i].FieldUsed ? "R" : "") + (v.ColorPoint[i].FieldUsed ? "C" : "") +
			(v.MonitorStandardTiming[i].FieldUsed ? "M" : "") + (v.ManufacturerSpecified[i].FieldUsed ? "X" : "");
	}

	[Fact]
	public void EachDescriptorKindIsSeenByItsOwnViewAndDecoded()
	{
		VesaData v = new VesaData();
		ColorPointData c = v.ColorPoint[0];
		// Setting FieldUsed on one view's entry makes that slot hold that view's kind, as the four
		// slots filled here show.
		c.FieldUsed = true;
		c.WhitePointIndex1 = 1;
		c.WhiteX1 = 0.3125;
		c.WhiteY1 = 0.329;
		c.Gamma1 = 2.3;
		// White x 1.0 and gamma 3.6 are refused. A 10-bit chromaticity fraction stays below 1, and
		// a gamma stored as g × 100 − 100 in one byte tops out at 3.55.
		Assert.Throws<ArgumentException>(() => c.WhiteX2 = 1.0);
		Assert.Throws<ArgumentException>(() => c.Gamma2 = 3.6);
		v.MonitorStandardTiming[1].FieldUsed = true;
		v.MonitorStandardTiming[1].StandardTiming[0].FieldUsed = true;
		v.MonitorStandardTiming[1].StandardTiming[0].HorizontalActivePixels = 1024;
		v.MonitorStandardTiming[1].StandardTiming[0].ImageAspectRatio = StandardTimingsData.ImageAspectRatioEnum.RATIO_4_3;
		v.MonitorStandardTiming[1].StandardTiming[0].RefreshRate = 85;
		v.ManufacturerSpecified[2].FieldUsed = true;
		v.ManufacturerSpecified[2].Type = 5;
		v.ManufacturerSpecified[2].Data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 };
		v.MonitorDetailsString[3].FieldUsed = true;
		v.MonitorDetailsString[3].DataType = MonitorDetailsStringData.DataTypeEnum.ASCII_STRING;
		v.MonitorDetailsString[3].Data = "hello";
		Assert.Equal(new string[] { "C", "M", "X", "S" }, new string[] { Kinds(v, 0), Kinds(v, 1), Kinds(v, 2), Kinds(v, 3) });

		string text = Interpret(EdidRead(v.RawData.ByteArray));
		// 0.3125 prints rounded to three decimals as 0.313.
		Assert.Contains("Descriptor 1: colour point, white point 1: x 0.313 y 0.329, gamma 2.30\n", text);
		Assert.Contains("Descriptor 2: standard timings: 1024x768 @ 85 Hz\n", text);
		Assert.Contains("Descriptor 3: manufacturer data, tag 0x05: 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D\n", text);
		Assert.Contains("Descriptor 4: text \"hello\"\n", text);

		// Range limits with secondary GTF, an interlaced analog timing, and an unused descriptor.
		MonitorRangeLimitsData r = v.MonitorRangeLimits[0];
		r.FieldUsed = true;
		r.MinimumVerticalRate = 50;
		r.MaximumVerticalRate = 76;
		r.MinimumHorizontalRate = 30;
		r.MaximumHorizontalRate = 83;
		r.MaximumPixelClock = 170;
		r.SecondaryGTF = true;
		// StartFrequency, C and J hold the stored bytes, so the text shows 20 × 2 = 40 kHz, 80 / 2
		// = 40 and 40 / 2 = 20, while M and K print as set.
		r.StartFrequency = 20;
		r.C = 80;
		r.M = 600;
		r.K = 128;
		r.J = 40;
		DetailedTimingData t = v.DetailedTiming[1];
		t.FieldUsed = true;
		// 4096 overflows the 12-bit active field, and 64 overflows the 6-bit vertical sync offset.
		Assert.Throws<ArgumentException>(() => t.HorizontalActive = 4096);
		Assert.Throws<ArgumentException>(() => t.VerticalSyncOffset = 64);
		Assert.Throws<ArgumentException>(() => t.PixelClock = 5);
		// 25175 kHz is stored in 10 kHz units as 2517, which prints as 25.17 MHz.
		t.PixelClock = 25175;
		t.HorizontalActive = 640;
		t.VerticalActive = 240;
		t.Interlaced = true;
		t.Stereo = DetailedTimingData.StereoEnum.SIDE_BY_SIDE;
		t.Serrations = true;
		// Turning the manufacturer entry off leaves slot 2 with no kind, which prints as unused.
		v.ManufacturerSpecified[2].FieldUsed = false;
		Assert.Equal(new string[] { "R", "T", "", "S" }, new string[] { Kinds(v, 0), Kinds(v, 1), Kinds(v, 2), Kinds(v, 3) });

		text = Interpret(EdidRead(v.RawData.ByteArray));
		Assert.Contains("Descriptor 1: monitor range limits, vertical 50-76 Hz, horizontal 30-83 kHz, maximum pixel clock 170 MHz, " +
			"secondary GTF: start frequency 40 kHz, C 40, M 600, K 128, J 20\n", text);
		Assert.Contains("Descriptor 2: detailed timing, pixel clock 25.17 MHz\n", text);
		Assert.Contains("  interlaced: yes, stereo: side by side, sync: analog composite, serrations: yes, sync on green\n", text);
		Assert.Contains("Descriptor 3: unused\n", text);
	}

	[Fact]
	public void PlugInWithoutTraciiXlTracerModeWritesItsLicenceText()
	{
		// Each HardwareInfo here lacks either the TRACII_XL board type or tracer_frame, and each
		// one gets the licence text instead of any decoding.
		PlugIn plugin = new PlugIn();
		Assert.Equal(Edid.DeviceDescription, plugin.SupportedDevices[0]);
		HardwareInfo[] boards = {
			new HardwareInfo { board_type = BoardType.DUMMY },
			new HardwareInfo { board_type = BoardType.DUMMY, tracer_frame = true },
			new HardwareInfo { board_type = BoardType.TRACII_XL } };
		foreach (HardwareInfo hw in boards)
		{
			plugin.HardwareInfo = hw;
			// UsedDevice 0 selects the first supported device, the EDID description checked above.
			plugin.UsedDevice = 0;
			using (RichTextBox rtb = new RichTextBox())
			{
				plugin.InterpretData(EdidRead(Bytes(Block)), rtb);
				Assert.StartsWith("No license. You need a \"Tracii XL\" with the \"Tracer Mode\" option", rtb.Text);
				Assert.DoesNotContain("Header", rtb.Text);
			}
		}
	}

	[Fact]
	public void MessageWithoutACompleteBlockGetsOneLine()
	{
		byte[] block = Bytes(Block);
		byte[] half = new byte[64];
		Array.Copy(block, half, 64);
		// Each message misses one condition: no parts, only an error part, a 64-byte read, no
		// offset write, offset 0x80, a short read before the full one, address 0x51, or a NACKed
		// read address.
		ArrayList[] messages = {
			new ArrayList(),
			new ArrayList { new ParsedTraceDataError() },
			EdidRead(half),
			new ArrayList { Rx(block) },
			new ArrayList { Tx(0x80), Rx(block) },
			new ArrayList { Tx(0x00), Rx(half), Rx(block) },
			new ArrayList { Tx(0x00, 0x51), Rx(block, 0x51) },
			new ArrayList { Tx(0x00), Part(0x50, ParsedTraceData.DataDirection.DIRECTION_RX, true, block,
				ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NACK) } };
		foreach (ArrayList m in messages)
			Assert.Equal(NoBlock, Interpret(m));
	}
}
