/*
 * SMBus block write-read message: one command with separate lists for the bytes sent and the bytes
 * received. Both lists are created empty and exposed get-only as DataTx and DataRx, and the base
 * starts with a default address, a zero command and no PEC.
 */
using brabevex.I2cApi.Cpp;

namespace brabevex.I2cApi.DotNet
{
  public sealed partial class SmbMasterMessageBlockWriteRead : SmbMasterMessageCmd
  {
    private ArrayListByte m_data_tx;
    private ArrayListByte m_data_rx;

    public SmbMasterMessageBlockWriteRead()
        : base(new I2cAddress(), 0, false)
    {
      m_data_tx = new ArrayListByte();
      m_data_rx = new ArrayListByte();
    }

    /// <summary>
    /// Starts from an empty instance and adds each sent and each received byte, so the copy fills
    /// its own two lists rather than taking this message's lists.
    /// </summary>
    public override object Clone()
    {
      SmbMasterMessageBlockWriteRead tmp = new SmbMasterMessageBlockWriteRead();
      tmp.Address = this.Address;
      tmp.Command = this.Command;
      for (int i = 0; i < this.DataTx.Count; i++)
        tmp.DataTx.Add(this.DataTx[i]);
      for (int i = 0; i < this.DataRx.Count; i++)
        tmp.DataRx.Add(this.DataRx[i]);
      tmp.WithPec = this.WithPec;
      return tmp;
    }

    public ArrayListByte DataTx
    {
      get { return m_data_tx; }
    }

    public ArrayListByte DataRx
    {
      get { return m_data_rx; }
    }
  };
}
