// Stand-in for the board's native C++ driver layer (brabevex.I2cApi.Cpp): the SMBus master of the
// emulated board, which runs each SMBus transfer as its I2C framing on the board's bus.
// See ../../README.md.
using System;

namespace brabevex.I2cApi.Cpp
{
  public enum SmbStatus
  {
    SMB_OK = 0,
    // a byte, the address included, was not acknowledged
    SMB_NACK,
    // the PEC byte read does not match the CRC of the bytes of the transfer
    SMB_PEC_ERROR
  }

  /// <summary>
  /// The SMBus protocols on 7-bit addresses. Words go low byte first. With PEC, a CRC-8
  /// (polynomial 0x07) over every byte of the transfer, address bytes included, follows the last
  /// byte written, or is read after the last byte read.
  /// </summary>
  public sealed class CSmbMaster
  {
    public CSmbMaster(CBoard board)
    {
      m_board = board;
    }

    private CBoard m_board;
    private byte m_crc;

    public SmbStatus QuickCommand(byte address, bool tx_direction)
    {
      byte[] rx;
      return tx_direction ? Transfer(address, new byte[0], -1, false, out rx)
                          : Transfer(address, null, 0, false, out rx);
    }

    public SmbStatus SendByte(byte address, byte data, bool pec)
    {
      byte[] rx;
      return Transfer(address, new byte[] { data }, -1, pec, out rx);
    }

    public SmbStatus ReceiveByte(byte address, bool pec, out byte data)
    {
      byte[] rx;
      SmbStatus status = Transfer(address, null, 1, pec, out rx);
      data = status == SmbStatus.SMB_OK ? rx[0] : (byte)0;
      return status;
    }

    public SmbStatus WriteByte(byte address, byte cmd, byte data, bool pec)
    {
      byte[] rx;
      return Transfer(address, new byte[] { cmd, data }, -1, pec, out rx);
    }

    public SmbStatus ReadByte(byte address, byte cmd, bool pec, out byte data)
    {
      byte[] rx;
      SmbStatus status = Transfer(address, new byte[] { cmd }, 1, pec, out rx);
      data = status == SmbStatus.SMB_OK ? rx[0] : (byte)0;
      return status;
    }

    public SmbStatus WriteWord(byte address, byte cmd, ushort data, bool pec)
    {
      byte[] rx;
      return Transfer(address, new byte[] { cmd, (byte)data, (byte)(data >> 8) }, -1, pec, out rx);
    }

    public SmbStatus ReadWord(byte address, byte cmd, bool pec, out ushort data)
    {
      byte[] rx;
      SmbStatus status = Transfer(address, new byte[] { cmd }, 2, pec, out rx);
      data = status == SmbStatus.SMB_OK ? (ushort)(rx[0] | (rx[1] << 8)) : (ushort)0;
      return status;
    }

    public SmbStatus ProcessCall(byte address, byte cmd, ushort data, bool pec, out ushort result)
    {
      byte[] rx;
      SmbStatus status = Transfer(address, new byte[] { cmd, (byte)data, (byte)(data >> 8) }, 2, pec, out rx);
      result = status == SmbStatus.SMB_OK ? (ushort)(rx[0] | (rx[1] << 8)) : (ushort)0;
      return status;
    }

    public SmbStatus BlockWrite(byte address, byte cmd, byte[] data, bool pec)
    {
      byte[] rx;
      return Transfer(address, Block(cmd, data), -1, pec, out rx);
    }

    public SmbStatus BlockRead(byte address, byte cmd, bool pec, out byte[] data)
    {
      return Transfer(address, new byte[] { cmd }, BLOCK, pec, out data);
    }

    public SmbStatus BlockWriteRead(byte address, byte cmd, byte[] data, bool pec, out byte[] result)
    {
      return Transfer(address, Block(cmd, data), BLOCK, pec, out result);
    }

    // rx_count for a read whose first byte gives the number of bytes that follow
    private const int BLOCK = int.MaxValue;

    private static byte[] Block(byte cmd, byte[] data)
    {
      byte[] tx = new byte[data.Length + 2];
      tx[0] = cmd;
      tx[1] = (byte)data.Length;
      data.CopyTo(tx, 2);
      return tx;
    }

    /// <summary>
    /// START; if tx is not null, the address for writing and the bytes of tx (and the PEC if
    /// nothing is read); if rx_count is not negative, a repeated start (after a write part), the
    /// address for reading, rx_count bytes (or a block: a count and as many bytes) and the PEC;
    /// STOP. The master acknowledges every byte it reads but the last.
    /// </summary>
    private SmbStatus Transfer(byte address, byte[] tx, int rx_count, bool pec, out byte[] rx)
    {
      m_board.CheckOpen();
      CBus bus = m_board.Bus;
      SmbStatus status = SmbStatus.SMB_OK;
      rx = null;
      m_crc = 0;
      bus.Start();
      if (tx != null)
      {
        bool ack = Send(bus, (byte)(address << 1));
        for (int i = 0; ack && i < tx.Length; i++)
          ack = Send(bus, tx[i]);
        if (ack && pec && rx_count < 0)
          ack = bus.Write(m_crc, true);
        if (!ack)
          status = SmbStatus.SMB_NACK;
        else if (rx_count >= 0)
          bus.Start();
      }
      if (status == SmbStatus.SMB_OK && rx_count >= 0)
      {
        if (!Send(bus, (byte)((address << 1) | 0x01)))
          status = SmbStatus.SMB_NACK;
        else
        {
          if (rx_count == BLOCK)
          {
            rx_count = Receive(bus);
            bus.Acknowledge(rx_count > 0 || pec);
          }
          rx = new byte[rx_count];
          for (int i = 0; i < rx_count; i++)
          {
            rx[i] = Receive(bus);
            bus.Acknowledge(i + 1 < rx_count || pec);
          }
          if (pec)
          {
            byte crc = m_crc;
            bool pec_ok = bus.Read(true) == crc;
            bus.Acknowledge(false);
            if (!pec_ok)
              status = SmbStatus.SMB_PEC_ERROR;
          }
        }
      }
      bus.Stop();
      return status;
    }

    private bool Send(CBus bus, byte data)
    {
      m_crc = CBus.Crc8(m_crc, data);
      return bus.Write(data, false);
    }

    private byte Receive(CBus bus)
    {
      byte data = bus.Read(false);
      m_crc = CBus.Crc8(m_crc, data);
      return data;
    }
  }
}
