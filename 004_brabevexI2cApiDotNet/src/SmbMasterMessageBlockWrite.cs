/*
 * SMBus block write message carrying the address, command, data to send and PEC flag; the default
 * constructor gives a zero command, empty data and no PEC.
 */
using System.Runtime.InteropServices;
using brabevex.I2cApi.Cpp;

namespace brabevex.I2cApi.DotNet
{
  public sealed class SmbMasterMessageBlockWrite : SmbMasterMessageCmdBlock
  {
    public SmbMasterMessageBlockWrite(I2cAddress i2c_address,
                                      byte cmd,
                                      ArrayListByte data,
                                      [MarshalAs(UnmanagedType.U1)]bool with_pec)
        : base(i2c_address, cmd, data, with_pec) { }

    public SmbMasterMessageBlockWrite()
        : base(new I2cAddress(), 0, new ArrayListByte(), false) { }

    /// <summary>
    /// Passes this message's own Data list to the full constructor instead of adding its bytes one
    /// by one.
    /// </summary>
    public override object Clone()
    {
      return new SmbMasterMessageBlockWrite(this.Address,
                                            this.Command,
                                            this.Data,
                                            this.WithPec);
    }
  };
}
