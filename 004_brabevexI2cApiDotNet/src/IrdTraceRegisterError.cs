/*
 * Records a problem met while decoding a trace into IRD registers. The Error code names the kind,
 * from I2C protocol and SMBus power events to sub-address and data faults, and the record keeps
 * the I2C address it concerns.
 */
namespace brabevex.I2cApi.DotNet
{
  public sealed class IrdTraceRegisterError : IrdTraceRegisterDataBase
  {
    public enum Error
    {
      ERROR_ADDITIONAL_DATA = 12,
      ERROR_SMB_INVALID = 11,
      ERROR_DATA_INCOMPLETE = 10,
      ERROR_SUB_ADDR_INVALID = 9,
      ERROR_SUB_ADDR_UNKNOWN = 8,
      ERROR_SUB_ADDR_NACK = 7,
      ERROR_SUB_ADDR_INCOMPLETE = 6,
      ERROR_IRD_DESCRIPTION_NA = 5,
      ERROR_I2C_ADDRESS = 4,
      ERROR_MSG_INCOMPLETE = 3,
      ERROR_SMB_POWER_OFF = 2,
      ERROR_SMB_POWER_ON = 1,
      ERROR_I2C_PROTOCOL = 0
    }
    public Error error;
    public IrdTraceRegisterError(Error error_value, I2cAddress i2c_addr)
      : base(i2c_addr)
    {
      error = error_value;
    }
  };
}
