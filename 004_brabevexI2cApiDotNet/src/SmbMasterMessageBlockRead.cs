/*
 * SMBus block read message holding an address, a command, a PEC flag and a data list; both
 * constructors give it an empty data list.
 */
using System.Runtime.InteropServices;
using brabevex.I2cApi.Cpp;

namespace brabevex.I2cApi.DotNet
{
  public sealed class SmbMasterMessageBlockRead : SmbMasterMessageCmdBlock
  {
    public SmbMasterMessageBlockRead(I2cAddress i2c_address,
                                     byte cmd,
                                     [MarshalAs(UnmanagedType.U1)]bool with_pec)
        : base(i2c_address, cmd, new ArrayListByte(), with_pec) { }

    public SmbMasterMessageBlockRead()
        : base(new I2cAddress(), 0, new ArrayListByte(), false) { }

    /// <summary>
    /// Copies each data byte one by one into the new instance's own list, so the clone does not
    /// share this message's list.
    /// </summary>
    public override object Clone()
    {
      SmbMasterMessageBlockRead tmp = new SmbMasterMessageBlockRead();
      tmp.Address = this.Address;
      tmp.Command = this.Command;
      for (int i = 0; i < this.Data.Count; i++)
        tmp.Data.Add(this.Data[i]);
      tmp.WithPec = this.WithPec;
      return tmp;
    }
  };
}
