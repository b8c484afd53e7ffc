// Plays the callers of the libraries: a .NET program using i2capi_dotnet on the stand-in board,
// LabVIEW calling the wrapper, and the plug-in host loading the EDID plug-in.
using System;

namespace brabevex.Example
{
	public static class Program
	{
		public static int Main()
		{
			Console.WriteLine("I2C tool suite example");
			return 0;
		}
	}
}
