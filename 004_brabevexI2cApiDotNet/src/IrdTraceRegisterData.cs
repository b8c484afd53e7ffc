/*
 * Holds one decoded register access from an IRD trace: the raw and described register, the
 * transfer direction, the data bytes with a validity flag, and the PEC result. It gives the base a
 * null I2C address.
 */
namespace brabevex.I2cApi.DotNet
{
  public sealed class IrdTraceRegisterData : IrdTraceRegisterDataBase
  {
    public enum Direction
    {
      DIRECTION_TX = 0,
      DIRECTION_RX = 1
    }

    public enum Pec
    {
      PEC_NA = 0,
      PEC_NACK = 1,
      PEC_CHECKSUM_ERROR = 2,
      PEC_OK = 3
    }

    public uint reg;
    public IrdDevice.Register reg_ird;
    public Direction direction;
    public ArrayListByte data;
    public bool data_ok;
    public Pec pec;
    public IrdTraceRegisterData() : base(null)
    {
      reg_ird = null;
      data = new ArrayListByte();
      data_ok = true;
      pec = Pec.PEC_NA;
    }
  };
}
