namespace brabevex.I2cApi.DotNet
{
	/// <summary>
	/// Base clase for IRD information - contains only I2C address.
	/// </summary>
	public abstract class IrdTraceValueDataBase
	{
		/// <summary>
		/// I2C address of the IC.
		/// </summary>
		public I2cAddress i2c_address;
		// ---------------------------------------------------------------------
		/// <summary>
		/// Initializes base clase for IRD information.
		/// </summary>
		/// <param name="i2c_addr">I2C address of the IC; might be <c>null</c>.</param>		
		protected IrdTraceValueDataBase(I2cAddress i2c_addr)
		{
			// A null address is allowed; the formatters then leave every address field empty.
			i2c_address = i2c_addr;
		}
	}
}
