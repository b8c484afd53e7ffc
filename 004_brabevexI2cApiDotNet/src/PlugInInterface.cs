namespace brabevex.I2cApi.DotNet {
using System;
using System.Collections;
using System.Windows.Forms;

/// <summary>
/// Base of a plug-in that the plug-in host loads to interpret traced data of the devices it
/// supports.
/// </summary>
public abstract class PlugInInterface {
	public abstract VersionNumber Version { get; }

	/// <summary>
	/// The descriptions of the devices the plug-in supports.
	/// </summary>
	public abstract ArrayList SupportedDevices { get; }

	/// <summary>
	/// Index into SupportedDevices of the device to interpret data for.
	/// </summary>
	public abstract int UsedDevice { set; }

	public abstract HardwareInfo HardwareInfo { set; }

	/// <summary>
	/// Interprets the parsed parts of one complete traced message.
	/// </summary>
	public abstract void InterpretData(ArrayList data, RichTextBox result);

	public abstract void InterpretData(SmbTracerMessage data, RichTextBox result);
}
}
