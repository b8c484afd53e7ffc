// Temporary declarations, filled in by the EDID issue.
using System;
using System.Collections;
using System.Windows.Forms;
using brabevex.I2cApi.DotNet;

namespace brabevex.I2cStudio
{
	public class FeatureSupportData { }
	public class EstablishedTimingsData { }
	public class DetailedTimingData { public bool FieldUsed { set { throw new NotImplementedException(); } } }
	public class ColorPointData { }
	public class Edid
	{
		public static string DeviceDescription { get { throw new NotImplementedException(); } }
		public void InterpretData(ArrayList data, RichTextBox result) { throw new NotImplementedException(); }
	}
	public partial class VesaData
	{
		private void Init() { throw new NotImplementedException(); }
	}
}
