/*
 * Tests that IrdReader reads IRD device files and that IrdMap maps them to addresses. ReadVariant
 * writes a copy of i2c_device.ird with one text replaced, reads it, and returns the reader's error
 * message, or null if the read succeeds. Each error test is therefore one substitution followed by
 * a check of the reported line and wording. The first test also scans directories, maps files and
 * aliases, counts change events, round-trips the map through BinaryFormatter, and removes entries.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using brabevex.I2cApi.DotNet;
using Xunit;

public class IrdTests
{
	static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

	static string Data(string name)
	{
		return Path.Combine(DataDir, name);
	}

	// Reads a copy of i2c_device.ird with one text replaced; returns the reader's message.
	static string ReadVariant(string old_text, string new_text, bool header_only = false)
	{
		string text = File.ReadAllText(Data("i2c_device.ird"));
		// The check makes a stale replacement text fail the test, instead of reading the unchanged
		// file.
		Assert.Contains(old_text, text);
		string path = Path.Combine(Path.GetTempPath(), "ird_variant_" + Guid.NewGuid().ToString("N") + ".ird");
		File.WriteAllText(path, text.Replace(old_text, new_text));
		try
		{
			IrdReader reader = new IrdReader();
			if (header_only)
				reader.ReadHeader(path, null);
			else
				reader.Read(path, null);
			// Null means the reader accepted the variant.
			return null;
		}
		catch (ExceptionIrdReader e)
		{
			// Every failure must name the file it came from, in quotes.
			Assert.Contains("\"" + path + "\"", e.Message);
			return e.Message;
		}
		finally
		{
			File.Delete(path);
		}
	}

	[Fact]
	public void ReadsDevicesAndMapsThemToAddresses()
	{
		IrdDevice i2c = new IrdReader().Read(Data("i2c_device.ird"), null);
		Assert.Equal("I2CDEV", i2c.name);
		Assert.Equal(IrdDevice.BusType.I2C, i2c.bus_type);
		Assert.Equal(1, i2c.sub_addr_width);
		Assert.True(i2c.auto_increment);
		IrdDevice.Register temp = i2c.registers["temp"] as IrdDevice.Register;
		Assert.Equal(IrdDevice.Register.Format.WORD, temp.format);
		Assert.Equal(1u, temp.sub_addr_read);
		Assert.True(i2c.types["int"] is IrdDevice.TypeInt);
		Assert.Equal("chars", (i2c.types["name8"] as IrdDevice.TypeString).allowed_ascii);
		Assert.Equal(4u, (i2c.types["bytes4"] as IrdDevice.TypeArray).length);
		ArrayList ctrl_values = i2c.GetValuesByRegister("ctrl");
		Assert.Equal(new[] { "Enable", "Mode" }, new[] { (ctrl_values[0] as IrdDevice.Value).name, (ctrl_values[1] as IrdDevice.Value).name });
		IrdDevice.Value name = i2c.GetValuesByRegister("name_hi")[0] as IrdDevice.Value;
		// Name is built from two sources, name low and name high; stop_byte 3 on the second means
		// it takes four bytes.
		Assert.Equal(2, name.sources.Count);
		Assert.Equal(3u, (name.sources[1] as IrdDevice.Value.Source).stop_byte);
		// The I2C device describes neither an SMBus quick command nor a send and receive byte
		// register.
		Assert.Null(i2c.GetQuickCommandRegister());
		Assert.Null(i2c.GetSendReceiveByteRegister());

		IrdDevice smb = new IrdReader().Read(Data("smb_device.ird"), null);
		Assert.Equal(IrdDevice.BusType.SMB, smb.bus_type);
		Assert.True(smb.pec_support);
		Assert.Equal("quick", smb.GetQuickCommandRegister().id);
		Assert.Equal("status", smb.GetSendReceiveByteRegister().id);

		// the directories: the bad file is reported, the good ones are listed with their headers
		IrdMap map = new IrdMap();
		int changes = 0;
		map.OnMappingChanged += () => changes++;
		// The bad folder holds missing_address.ird, which is reported in errors without stopping
		// the scan of the good files.
		map.IrdDirectories = new ArrayList { DataDir, Data("bad") };
		ArrayList errors = new ArrayList();
		ArrayList devices = map.GetIrdFiles(errors);
		Assert.Equal(2, devices.Count);
		string error = Assert.Single(errors) as string;
		Assert.Contains("missing_address.ird", error);
		// The order of the listed devices is not assumed, so SMBDEV is picked by name.
		IrdMap.Device smb_dev = (devices[0] as IrdMap.Device).name == "SMBDEV" ? devices[0] as IrdMap.Device : devices[1] as IrdMap.Device;
		Assert.Equal(Data("smb_device.ird"), smb_dev.ird_file);
		Assert.Equal(new ArrayList { new I2cAddress(0x51, false), new I2cAddress(0x52, false) }, smb_dev.i2c_addresses);
		Assert.Equal(new[] { "Brabevex Test", "SMBus test device with PEC", "Sensor" },
		             new[] { smb_dev.manufacturer, smb_dev.description, smb_dev.device_type });

		// a bare file name is found in the directories
		I2cAddress a50 = new I2cAddress(0x50, false), a51 = new I2cAddress(0x51, false);
		// A bare file name only resolves because IrdDirectories was set above.
		map.SetIrdFile(a50, "i2c_device.ird");
		Assert.Equal(Data("i2c_device.ird"), map.GetIrdFile(a50));
		Assert.Equal("I2CDEV", map.GetIrdDevice(a50).name);
		// An alias can be set before the address has a file.
		map.SetAlias(a51, "sensor");
		map.SetIrdFile(a51, Data("smb_device.ird"));
		Assert.Equal("sensor", map.GetAlias(a51));
		// An address without an alias gives "", not null.
		Assert.Equal("", map.GetAlias(a50));
		Assert.Equal(2, map.I2cAddresses.Count);
		// The three calls above, SetIrdFile, SetAlias and SetIrdFile, make up the count, so
		// setting the directories and scanning them raised no event.
		Assert.Equal(3, changes);

		// Serialization round trip through BinaryFormatter
		MemoryStream stream = new MemoryStream();
		new BinaryFormatter().Serialize(stream, map.Serialization);
		stream.Position = 0;
		IrdMap copy = new IrdMap();
		int copy_changes = 0;
		copy.OnMappingChanged += () => copy_changes++;
		copy.Serialization = new BinaryFormatter().Deserialize(stream) as IrdMap.SerializationData;
		// Restoring the whole mapping raises a single event, not one for each address.
		Assert.Equal(1, copy_changes);
		// a binder re-maps its own type only; the lists and addresses bind as usual
		foreach (System.Runtime.Serialization.SerializationBinder binder in new System.Runtime.Serialization.SerializationBinder[] { new IrdMap.SerializationData(), new I2cAddress() }) {
			stream.Position = 0;
			BinaryFormatter bound = new BinaryFormatter();
			bound.Binder = binder;
			// Each binder must still give both mapped addresses when the same stream is read
			// again.
			Assert.Equal(2, ((IrdMap.SerializationData)bound.Deserialize(stream)).m_i2c_addresses.Count);
		}
		Assert.Equal("sensor", copy.GetAlias(a51));
		Assert.Equal(Data("i2c_device.ird"), copy.GetIrdFile(a50));
		Assert.Equal("SMBDEV", copy.GetIrdDevice(a51).name);

		map.Remove(a50);
		Assert.False(map.Contains(a50));
		// Asking for an address that is not mapped throws rather than returning null.
		Assert.Throws<ExceptionIrdMap>(() => map.GetIrdFile(a50));
		map.Clear();
		map.Clear();
		Assert.Empty(map.I2cAddresses);
		// Five is the three above plus two more from Remove and the two Clear calls.
		Assert.Equal(5, changes);
	}

	[Fact]
	public void MissingAttributeNamesItsElementAndLine()
	{
		ArrayList errors = new ArrayList();
		IrdMap map = new IrdMap();
		map.IrdDirectories = new ArrayList { Data("bad") };
		// A folder of nothing but bad files yields no devices and exactly one error.
		Assert.Empty(map.GetIrdFiles(errors));
		Assert.Equal("The IRD file \"" + Data("bad/missing_address.ird") + "\" contains an error in line 9."
		             + "The <i2c_address> element does not contain the \"address\" attribute.", Assert.Single(errors));

		// Each removal leaves the element without an attribute it needs, and the message names the
		// element, the attribute and its line.
		string msg = ReadVariant("reg=\"temp\" start_byte=\"0\"", "reg=\"temp\"");
		Assert.Contains("line 41.The <source> element does not contain the \"start_byte\" attribute.", msg);
		msg = ReadVariant("format=\"byte\" sub_addr_read=\"0x30\" sub_addr_write=\"0x30\"", "format=\"empty\"");
		Assert.Contains("line 23.The <register> element does not contain the \"sub_addr_write\" attribute.", msg);
	}

	[Fact]
	public void FileBreakingTheDtdOrXmlFailsWithFileAndLine()
	{
		// an element the DTD does not allow there, an undeclared attribute, XML not well-formed, a bad number
		Assert.Contains("line 7. The element 'header' has invalid child element 'descr'",
		                ReadVariant("<description>I2C test device: byte sub-address, auto-increment</description>", "<descr/>"));
		Assert.Contains("line 35. The 'colour' attribute is not declared",
		                ReadVariant("<value name=\"Mode\">", "<value name=\"Mode\" colour=\"red\">"));
		// A misspelt end tag makes the XML not well-formed, and the parser reports it at the start
		// tag.
		Assert.Contains("line 10. The 'header' start tag", ReadVariant("</header>", "</headr>"));
		Assert.Contains("line 37. Could not find any recognizable digits",
		                ReadVariant("start_bit=\"1\"", "start_bit=\"x1\""));

		// ReadHeader stops after the header: a fault behind it is not seen; a missing directory fails too
		Assert.Null(ReadVariant("<value name=\"Mode\">", "<value name=\"Mode\" colour=\"red\">", true));
		Assert.Contains("Could not find", Assert.Throws<ExceptionIrdReader>(() => new IrdReader().Read(Data("none/none.ird"), null)).Message);
	}

	[Fact]
	public void VerifierRejectsDanglingReferences()
	{
		// The value now names a type that no element of the device defines.
		Assert.EndsWith("contains an error. The value \"Serial\" refers to the type \"bytes5\", which this device does not describe.",
		                ReadVariant("<type name=\"bytes4\"/>", "<type name=\"bytes5\"/>"));
		Assert.EndsWith("The value \"Serial\" refers to the register \"serial2\", which this device does not describe.",
		                ReadVariant("<source reg=\"serial\"", "<source reg=\"serial2\""));
		// Removing the ascii element leaves name8 pointing at a character map that no longer
		// exists.
		Assert.EndsWith("The string type \"name8\" refers to the character map \"chars\", which is not an ascii type of this device.",
		                ReadVariant("<ascii id=\"chars\"/>", ""));
		// Pointing allowed_ascii at an array type is rejected just as a missing map is.
		Assert.Contains("\"bytes4\", which is not an ascii type",
		                ReadVariant("allowed_ascii=\"chars\"", "allowed_ascii=\"bytes4\""));
	}
}
