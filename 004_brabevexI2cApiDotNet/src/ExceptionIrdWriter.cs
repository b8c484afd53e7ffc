/*
 * Declares an exception type that carries only a caller-supplied message.
 */
using System;

namespace brabevex.I2cApi.DotNet
{
	public class ExceptionIrdWriter : Exception
	{
		public ExceptionIrdWriter(string msg)
			: base(msg)
		{
		}
	}
}
