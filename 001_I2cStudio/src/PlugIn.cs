/*
 * Plug-in entry point that offers one supported device and creates a new Edid object when device 0
 * is selected. It hands captured bytes to that object only after the hardware information given
 * through HardwareInfo shows the required board type with the tracer option.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using brabevex.I2cApi.DotNet;
using brabevex.I2cStudio;

public sealed class PlugIn : PlugInInterface
{
	private ArrayList m_devices;
	private int m_used_device;
	private HardwareInfo m_hwinfo;
	// device specific attributes
	private Edid m_edid;

	public PlugIn()
	{
		UsedDevice = 0;
	}

	public override VersionNumber Version
	{
		get
		{
			VersionNumber ver = new VersionNumber();
			ver.major = 1;
			ver.minor = 0;
			ver.build = 0;
			return ver;
		}
	}

	public override ArrayList SupportedDevices
	{
		get
		{
			// The list is built on first read and reused afterwards, so every caller gets the same
			// list; index 0 in it matches case 0 in UsedDevice and InterpretData.
			if (m_devices == null)
			{
				m_devices = new ArrayList();
				m_devices.Add(Edid.DeviceDescription);
			}
			return m_devices;
		}
	}

	public override int UsedDevice
	{
		set
		{
			m_used_device = value;

			// Selecting device 0 again replaces m_edid with a new instance; any other value only
			// changes m_used_device.
			switch (value)
			{
				case 0:
					m_edid = new Edid();
					break;
			}
		}
	}

	public override HardwareInfo HardwareInfo
	{
		set { m_hwinfo = value; }
	}

	public override void InterpretData(ArrayList data, RichTextBox result)
	{
		// This is checked on every call against the values last given to HardwareInfo. On failure
		// a fixed message goes to the text box and no data is decoded.
		if (m_hwinfo.board_type != BoardType.TRACII_XL ||
			!m_hwinfo.tracer_frame)
		{
            result.SelectedText = "No license. You need a \"Tracii XL\" with the \"Tracer Mode\" option to be able to use this plug-in.\n\nFor more informations get in contact with the vendor's sales department:\n\n  Example Devices GmbH\n  Sample Street 1\n  12345 Sampletown\n  Germany\n  fon: +49 (0)00 000000 00\n  fax: +49 (0)00 000000 01\n  sales@vendor.example\n";
			return;
		}

		switch (m_used_device)
		{
			case 0:
				m_edid.InterpretData(data, result);
				break;
			default:
				break;
		}
	}

	public override void InterpretData(SmbTracerMessage data, RichTextBox result)
	{
	}
}
