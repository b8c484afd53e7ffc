using System;
using System.Collections;

namespace brabevex.I2cApi.DotNet
{
  //------------------------------------------------------------------------
  // SMBus TRACE PARSER
  //------------------------------------------------------------------------
  internal sealed class IrdTraceRegisterParserSmb
  {
    private ParsedTracerMessageList m_msgs;
    private IrdMap m_ird_map;

    /// <summary>
    /// Without the ird licence, an empty map is used, so every address later reports that no
    /// description is available.
    /// </summary>
    public IrdTraceRegisterParserSmb(ParsedTracerMessageList msgs, IrdMap ird_map, HardwareInfo hwinfo)
    {
      m_msgs = msgs;

      if (hwinfo.software_licenses.ird == true)
      {
        m_ird_map = ird_map;
      }
      else
      {
        m_ird_map = new IrdMap();
      }
    }

    /// <summary>
    /// Decodes one complete message as one SMBus transfer: a write part alone, a read part alone,
    /// or a write part and a read part after a repeated start. The command code (the first byte
    /// written) names the register; a PEC byte may follow the last byte if the device supports
    /// PEC. A transfer that fits no kind gives ERROR_SMB_INVALID.
    /// </summary>
    public IrdTraceRegisterDataContainer Parse(int combined_msg_index)
    {
      IrdTraceRegisterDataContainer out_result;

      out_result = new IrdTraceRegisterDataContainer();
      out_result.combined_msg_index = combined_msg_index;
      out_result.parsed_msgs = m_msgs.GetCompleteMessage(combined_msg_index);

      try
      {
        ParseBackend(out_result.parsed_msgs, out_result.parsed_registers);
      }
      catch (IrdTraceRegisterError ex)
      {
        out_result.parsed_registers.Add(ex);
      }
      return out_result;
    }

    private void ParseBackend(ArrayList msgs, ArrayList results)
    {
      ParsedTraceData tx = null, rx = null, ptd, last;
      IrdDevice ird = null;
      IrdDevice.Register reg_ird = null;
      IrdTraceRegisterData trd;
      int len = -1;           // bytes of the last part before its PEC
      bool send_byte_pec;
      int i;

      // Like an I2C transfer, it must begin with a start and end with a stop.
      ptd = msgs[0] as ParsedTraceData;
      last = msgs[msgs.Count - 1] as ParsedTraceData;
      if (ptd.start_cond == false || last.stop_cond == false)
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_MSG_INCOMPLETE, null);
      }

      for (i = 0; i < msgs.Count; i++)
      {
        ird = IrdTraceRegisterParserI2c.GetIrdDevice(m_ird_map, msgs[i] as ParsedTraceData);
      }

      if (msgs.Count == 1 && ptd.data_direction == ParsedTraceData.DataDirection.DIRECTION_TX)
      {
        tx = ptd;
      }
      else if (msgs.Count == 1 && ptd.data_direction == ParsedTraceData.DataDirection.DIRECTION_RX)
      {
        rx = ptd;
      }
      else if (msgs.Count == 2 && ptd.data_direction == ParsedTraceData.DataDirection.DIRECTION_TX &&
               last.data_direction == ParsedTraceData.DataDirection.DIRECTION_RX && ptd.i2c_address == last.i2c_address)
      {
        tx = ptd;
        rx = last;
      }
      else
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SMB_INVALID, ptd.i2c_address);
      }

      if (last.data.Count == 0)
      {
        // quick command: the address alone, its R/W bit is the data
        reg_ird = ird.GetQuickCommandRegister();
        if ((rx != null && tx != null) || reg_ird == null)
        {
          throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SMB_INVALID, ptd.i2c_address);
        }
        results.Add(CreateRegisterData(last, reg_ird, 0, 0, 0));
        return;
      }

      if (rx == null)
      {
        // write byte, write word, block write (command, count, bytes); two bytes whose second
        // is the PEC of the first are a send byte with PEC rather than a write byte without
        send_byte_pec = ird.GetSendReceiveByteRegister() != null && ird.pec_support == true && tx.data.Count == 2 &&
                        ParsePec(tx, null, tx, 1) != IrdTraceRegisterData.Pec.PEC_CHECKSUM_ERROR;
        reg_ird = IrdTraceRegisterParserI2c.FindRegister(ird, tx.data[0], true);
        len = GetLength(reg_ird, tx.data, 1);
        if (len >= 0 && Fits(tx.data.Count, 1 + len, ird) && send_byte_pec == false)
        {
          len = 1 + len;
          results.Add(CreateRegisterData(tx, reg_ird, tx.data[0], len - GetDataLength(reg_ird, tx.data, 1), len));
        }
        else
        {
          // send byte: one byte without command code
          reg_ird = ird.GetSendReceiveByteRegister();
          len = 1;
          if (reg_ird == null || !Fits(tx.data.Count, len, ird))
          {
            throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SMB_INVALID, ptd.i2c_address);
          }
          results.Add(CreateRegisterData(tx, reg_ird, 0, 0, len));
        }
      }
      else if (tx == null)
      {
        // receive byte
        reg_ird = ird.GetSendReceiveByteRegister();
        len = 1;
        if (reg_ird == null || !Fits(rx.data.Count, len, ird))
        {
          throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SMB_INVALID, ptd.i2c_address);
        }
        results.Add(CreateRegisterData(rx, reg_ird, 0, 0, len));
      }
      else if (tx.data.Count == 0)
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SMB_INVALID, ptd.i2c_address);
      }
      else if (tx.data.Count == 1)
      {
        // read byte, read word, block read (count, bytes)
        reg_ird = IrdTraceRegisterParserI2c.FindRegister(ird, tx.data[0], false);
        len = GetLength(reg_ird, rx.data, 0);
        if (len < 0 || !Fits(rx.data.Count, len, ird))
        {
          throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SMB_INVALID, ptd.i2c_address);
        }
        results.Add(CreateRegisterData(rx, reg_ird, tx.data[0], len - GetDataLength(reg_ird, rx.data, 0), len));
      }
      else
      {
        // process call (a word each way) and block write-read (a block each way): the command
        // and the data written must fill the write part
        reg_ird = IrdTraceRegisterParserI2c.FindRegister(ird, tx.data[0], true);
        len = GetLength(reg_ird, rx.data, 0);
        if (len < 0 || GetLength(reg_ird, tx.data, 1) != tx.data.Count - 1 || !Fits(rx.data.Count, len, ird) ||
            (reg_ird.format != IrdDevice.Register.Format.WORD && reg_ird.format != IrdDevice.Register.Format.SMB_BLOCK))
        {
          throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SMB_INVALID, ptd.i2c_address);
        }
        results.Add(CreateRegisterData(tx, reg_ird, tx.data[0], tx.data.Count - GetDataLength(reg_ird, tx.data, 1), tx.data.Count));
        results.Add(CreateRegisterData(rx, reg_ird, tx.data[0], len - GetDataLength(reg_ird, rx.data, 0), len));
      }

      // The PEC covers the whole transfer and is shown with every register of it.
      for (i = 0; i < results.Count; i++)
      {
        trd = results[i] as IrdTraceRegisterData;
        trd.pec = ParsePec(tx, rx, last, len);
      }
    }

    /// <summary>
    /// A register entry holding the bytes first to end-1 of a part.
    /// </summary>
    private IrdTraceRegisterData CreateRegisterData(ParsedTraceData ptd, IrdDevice.Register reg_ird, uint reg, int first, int end)
    {
      IrdTraceRegisterData trd = new IrdTraceRegisterData();

      trd.i2c_address = ptd.i2c_address;
      switch (ptd.data_direction)
      {
        case ParsedTraceData.DataDirection.DIRECTION_TX:
          trd.direction = IrdTraceRegisterData.Direction.DIRECTION_TX;
          break;
        case ParsedTraceData.DataDirection.DIRECTION_RX:
          trd.direction = IrdTraceRegisterData.Direction.DIRECTION_RX;
          break;
      }
      trd.reg = reg;
      trd.reg_ird = reg_ird;
      for (int i = first; i < end; i++)
      {
        trd.data.Add(ptd.data[i]);
      }
      trd.data_ok = ptd.NumberOfAckDataBytes >= end;
      return trd;
    }

    /// <summary>
    /// The bytes a register's format takes from position pos of the data on: the count byte and
    /// the bytes of a block included. -1 for a format SMBus does not transfer this way.
    /// </summary>
    private int GetLength(IrdDevice.Register reg_ird, ArrayListByte data, int pos)
    {
      if (reg_ird == null)
      {
        return -1;
      }
      switch (reg_ird.format)
      {
        case IrdDevice.Register.Format.BYTE:
          return 1;
        case IrdDevice.Register.Format.WORD:
          return 2;
        case IrdDevice.Register.Format.SMB_BLOCK:
          return (pos < data.Count) ? 1 + data[pos] : -1;
      }
      return -1;
    }

    /// <summary>
    /// The data bytes of a register without the count byte of a block.
    /// </summary>
    private int GetDataLength(IrdDevice.Register reg_ird, ArrayListByte data, int pos)
    {
      int len = GetLength(reg_ird, data, pos);
      return (reg_ird.format == IrdDevice.Register.Format.SMB_BLOCK) ? len - 1 : len;
    }

    /// <summary>
    /// A part fits if it has just the bytes of its kind, or one more, the PEC, for a device
    /// that supports PEC.
    /// </summary>
    private bool Fits(int count, int len, IrdDevice ird)
    {
      return count == len || (count == len + 1 && ird.pec_support == true);
    }

    /// <summary>
    /// The PEC byte follows the len bytes of the last part. It is a CRC-8 (polynomial 0x07) over
    /// every byte of the transfer, the address bytes with their R/W bit included. A matching PEC
    /// that the device did not acknowledge gives PEC_NACK.
    /// </summary>
    private IrdTraceRegisterData.Pec ParsePec(ParsedTraceData tx, ParsedTraceData rx, ParsedTraceData last, int len)
    {
      byte crc = 0;

      if (last.data.Count != len + 1)
      {
        return IrdTraceRegisterData.Pec.PEC_NA;
      }

      if (tx != null)
      {
        crc = Crc8(crc, (byte)(tx.i2c_address.Address << 1));
        for (int i = 0; i < tx.data.Count && (tx != last || i < len); i++)
        {
          crc = Crc8(crc, tx.data[i]);
        }
      }
      if (rx != null)
      {
        crc = Crc8(crc, (byte)((rx.i2c_address.Address << 1) | 0x01));
        for (int i = 0; i < len; i++)
        {
          crc = Crc8(crc, rx.data[i]);
        }
      }

      if (crc != last.data[len])
      {
        return IrdTraceRegisterData.Pec.PEC_CHECKSUM_ERROR;
      }
      if (last.NumberOfAckDataBytes <= len)
      {
        return IrdTraceRegisterData.Pec.PEC_NACK;
      }
      return IrdTraceRegisterData.Pec.PEC_OK;
    }

    private static byte Crc8(byte crc, byte data)
    {
      crc ^= data;
      for (int i = 0; i < 8; i++)
      {
        crc = (byte)(((crc & 0x80) != 0) ? ((crc << 1) ^ 0x07) : (crc << 1));
      }
      return crc;
    }
  }
}
