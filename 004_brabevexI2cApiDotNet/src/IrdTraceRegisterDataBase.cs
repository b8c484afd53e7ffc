/*
 * Base of decoded IRD trace records: an Exception with a fixed message that keeps the I2C address
 * it is given.
 */
namespace brabevex.I2cApi.DotNet
{
  public abstract class IrdTraceRegisterDataBase : Exception
  {
    public I2cAddress i2c_address;

    protected IrdTraceRegisterDataBase(I2cAddress i2c_addr)
      : base("IRD register decoding")
    {
      i2c_address = i2c_addr;
    }
  }
}
