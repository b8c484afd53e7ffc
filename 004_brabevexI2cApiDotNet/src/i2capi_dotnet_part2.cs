/*
 * Turns complete traced bus messages into register accesses described by an IRD device map.
 * IrdTraceRegisterParser is the entry point. Under the message-list lock it returns a cached
 * result, or builds a new one: error parts are handled first, and otherwise the message goes to
 * the SMBus or the I2C parser depending on the bus type of the addressed devices. It then stamps
 * the result with the message's start and stop times. IrdTraceRegisterParserI2c walks a message
 * part by part and keeps a register pointer per device address; that table is reset for each
 * message and rebuilt from earlier messages when a read needs it. A failing part adds an
 * IrdTraceRegisterError to the result, and parsing goes on with the next part.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using brabevex.I2cApi.DotNet;


namespace brabevex.I2cApi.DotNet
{
  /// <summary>
  /// Holds one I2C and one SMBus parser built over the same message list and map, and a result
  /// cache that is emptied whenever the map reports a change.
  /// </summary>
  internal sealed class IrdTraceRegisterParser
  {
    private IrdTraceRegisterParserI2c m_i2c;
    private IrdTraceRegisterParserSmb m_smb;

    /// <summary>
    /// Keys are the CombinedStartReferences value of a complete message, not the combined index
    /// itself, so a hit can carry a stale combined_msg_index that Parse overwrites.
    /// </summary>
    private Cache m_cache;

    private IrdMap m_ird_map;
    private ParsedTracerMessageList m_msgs;

    public IrdTraceRegisterParser(ParsedTracerMessageList msgs, IrdMap ird_map, HardwareInfo hwinfo)
    {
      m_ird_map = ird_map;
      m_msgs = msgs;

      m_i2c = new IrdTraceRegisterParserI2c(msgs, ird_map, hwinfo);
      m_smb = new IrdTraceRegisterParserSmb(msgs, ird_map, hwinfo);
      m_cache = new Cache();

      // Cached results were built from the old device descriptions, so any mapping change must
      // drop them.
      m_ird_map.OnMappingChanged += new IrdMap.EventHandler(IrdMapChangedHandler);
    }

    /// <summary>
    /// Holds both monitors taken by MutexEnter for the whole lookup and parse, so the message list
    /// cannot change underneath the cache key or the parsers.
    /// </summary>
    public IrdTraceRegisterDataContainer Parse(int combined_msg_index)
    {
      IrdTraceRegisterDataContainer result = null;

      m_msgs.MutexEnter();
      try
      {
        TracerMessageList.StartReferencesList combined_start_references;
        int complete_message_index;

        combined_start_references = m_msgs.GetTracerMessageList().CombinedStartReferences;

        complete_message_index = combined_start_references[combined_msg_index];

        result = m_cache.GetItem(complete_message_index) as IrdTraceRegisterDataContainer;
        if (result == null)
        {
          // A message containing any error part is reported as errors only and never reaches the
          // register parsers.
          result = ParseErrorMessage(combined_msg_index);
          if (result == null)
          {
            // A single part addressed to an SMB device is enough to send the whole message to the
            // SMBus parser.
            if (IsSmbTransfer(combined_msg_index) == false)
            {
              result = m_i2c.Parse(combined_msg_index);
            }
            else
            {
              result = m_smb.Parse(combined_msg_index);
            }
          }

          // Expects parsed_msgs to hold at least one part; the first part gives the start time and
          // the last part gives the stop time.
          ParseTimestamps(result);

          // The last complete message is never cached, so each call parses it afresh from the
          // current message list.
          if (combined_msg_index + 1 < combined_start_references.Count)
          {
            // cache previously parsed message
            m_cache.Add(complete_message_index, result);
          }
        }
        else
        {
          // make sure that the combined message index is not an old cached version
          result.combined_msg_index = combined_msg_index;
        }
      }
      finally
      {
        // Releases the monitors even when a parser throws.
        m_msgs.MutexExit();
      }
      return result;
    }

    /// <summary>
    /// Returns null when no part is an error part, so the caller goes on to register parsing.
    /// Otherwise it returns a container with one error item for each part of the three listed error
    /// types. An error part of any other type adds no item but still produces a container.
    /// </summary>
    private IrdTraceRegisterDataContainer ParseErrorMessage(int combined_msg_index)
    {
      IrdTraceRegisterDataContainer result = null;
      ArrayList triacer_data_lst;
      ParsedTraceDataError ptd;
      int i;

      triacer_data_lst = m_msgs.GetCompleteMessage(combined_msg_index);
      for (i = 0; i < triacer_data_lst.Count; i++)
      {
        ptd = triacer_data_lst[i] as ParsedTraceDataError;
        if (ptd != null)
        {
          if (result == null)
          {
            result = new IrdTraceRegisterDataContainer();
            result.combined_msg_index = combined_msg_index;
            // All parts are kept, not only the error parts, so ParseTimestamps spans the whole
            // message.
            result.parsed_msgs = triacer_data_lst;
          }

          switch (ptd.error_type)
          {
            case ParsedTraceDataError.ErrorType.I2C_PROTOCOL_ERROR:
              {
                IrdTraceRegisterError item = new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_I2C_PROTOCOL, null);
                result.parsed_registers.Add(item);
                break;
              }

            case ParsedTraceDataError.ErrorType.SMB_POWER_ON:
              {
                IrdTraceRegisterError item = new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SMB_POWER_ON, null);
                result.parsed_registers.Add(item);
                break;
              }

            case ParsedTraceDataError.ErrorType.SMB_POWER_OFF:
              {
                IrdTraceRegisterError item = new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SMB_POWER_OFF, null);
                result.parsed_registers.Add(item);
                break;
              }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Checks every part. A part counts unless its address status is I2C_ADDRESS_NOT_AVAILABLE,
    /// even if the address was not acknowledged. It needs a map entry whose device bus_type is SMB.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    private bool IsSmbTransfer(int combined_msg_index)
    {
      IrdDevice ird_device;
      ParsedTraceData ptd;
      ArrayList triacer_data_lst;
      bool result = false;
      int i;

      triacer_data_lst = m_msgs.GetCompleteMessage(combined_msg_index);
      for (i = 0; i < triacer_data_lst.Count; i++)
      {
        ptd = triacer_data_lst[i] as ParsedTraceData;
        if (ptd != null && ptd.i2c_address_status != ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE &&
            m_ird_map.Contains(ptd.i2c_address))
        {
          ird_device = m_ird_map.GetIrdDevice(ptd.i2c_address);
          if (ird_device != null && ird_device.bus_type == IrdDevice.BusType.SMB)
          {
            result = true;
          }
        }
      }
      return result;
    }

    private void ParseTimestamps(IrdTraceRegisterDataContainer result)
    {
      ParsedTraceDataBase parsed_msg_first, parsed_msg_last;
      parsed_msg_first = result.parsed_msgs[0] as ParsedTraceDataBase;
      parsed_msg_last = result.parsed_msgs[result.parsed_msgs.Count - 1] as ParsedTraceDataBase;
      result.start_timestamp = parsed_msg_first.start_timestamp;
      result.stop_timestamp = parsed_msg_last.stop_timestamp;
    }

    /// <summary>
    /// Raised by the map's OnMappingChanged event.
    /// </summary>
    private void IrdMapChangedHandler()
    {
      m_cache.Clear();
    }
  }

  //------------------------------------------------------------------------
  // TRACE PARSER
  //------------------------------------------------------------------------
  internal sealed partial class IrdTraceRegisterParserI2c
  {
    private ParsedTracerMessageList m_msgs;
    private IrdMap m_ird_map;
    /// <summary>
    /// Register pointer per I2cAddress, boxed as uint. Writes set it, and auto-increment moves it.
    /// It is cleared at the start of each message and rebuilt by SearchAddrPointer when needed.
    /// </summary>
    private Hashtable m_current_reg;

    public IrdTraceRegisterParserI2c(ParsedTracerMessageList msgs, IrdMap ird_map, HardwareInfo hwinfo)
    {
      m_msgs = msgs;
      m_current_reg = new Hashtable();

      // Without the ird license flag the parser gets an IrdMap of its own instead of the shared
      // one passed in.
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
    /// (--) IRD registers are parsed. 
    /// (--) Header and Payloads are analysed.
    /// (--) It scans the IRD description (IrdDevice) to match Read/Write access
    /// (--) he access register to one of the IrdDevice.Register format
    /// (--) It then return to the I2C Server the 'now formated' IRD register access.
    /// </summary>
    public IrdTraceRegisterDataContainer Parse(int combined_msg_index)
    {
      // Each call starts from an empty pointer table, so the outcome does not depend on which
      // message was parsed before.
      return ParseBackend(combined_msg_index);
    }

    /// <summary>
    /// A write: a send byte, or the sub-address (which sets the device's register pointer)
    /// followed by the data of the registers from there on. With a null result list the part
    /// is only replayed to follow the register pointer.
    /// </summary>
    private unsafe void ParseTxSubmessage(ParsedTraceData ptd, ArrayList result)
    {
      IrdDevice ird;
      int current_msg_data_pos = 0;
      uint reg;

      // Throws IrdTraceRegisterError for a bad address or a missing description; ParseBackend or
      // SearchAddrPointer catches it.
      ird = GetIrdDevice(m_ird_map, ptd);

      // The send-byte check comes first, so a one-byte write to such a device is not read as a
      // sub-address.
      if (IsSendReceiveByte(ptd, ird) == true)
      {
        ParseSendReceiveByte(ptd, ird, IrdTraceRegisterData.Direction.DIRECTION_TX, result);
        return;
      }

      // Example: width 1 and data [0x10, 0xAB] gives reg 0x10 and position 1, so 0xAB becomes the
      // data of register 0x10.
      reg = ParseRegister(ptd, ird, &current_msg_data_pos);
      // Stored before any data is parsed, so a write that carries only a sub-address still sets
      // the pointer for a read later in the message.
      m_current_reg[ptd.i2c_address] = reg;

      ParseRegisters(ptd, ird, reg, current_msg_data_pos, IrdTraceRegisterData.Direction.DIRECTION_TX, result);
    }

    /// <summary>
    /// A read: a receive byte, or the data of the registers from the device's register pointer
    /// on. An unknown pointer is searched in the earlier messages to this address.
    /// </summary>
    private void ParseRxSubmessage(ParsedTraceData ptd, ArrayList result, int combined_msg_index)
    {
      IrdDevice ird;

      ird = GetIrdDevice(m_ird_map, ptd);

      if (IsSendReceiveByte(ptd, ird) == true)
      {
        ParseSendReceiveByte(ptd, ird, IrdTraceRegisterData.Direction.DIRECTION_RX, result);
        return;
      }

      // A replay (index -1) does not search again, so the search never recurses.
      if (!m_current_reg.Contains(ptd.i2c_address) && combined_msg_index >= 0)
      {
        // The search only fills m_current_reg; if it finds nothing usable, the check below throws.
        SearchAddrPointer(combined_msg_index, ptd.i2c_address);
      }
      if (!m_current_reg.Contains(ptd.i2c_address))
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SUB_ADDR_UNKNOWN, ptd.i2c_address);
      }

      // A read carries no sub-address, so its data starts at position 0 and belongs to the
      // register the pointer names.
      ParseRegisters(ptd, ird, (uint)m_current_reg[ptd.i2c_address], 0, IrdTraceRegisterData.Direction.DIRECTION_RX, result);
    }

    /// <summary>
    /// Splits the data from current_msg_data_pos on into the registers from reg on. Only a
    /// device with auto-increment takes more than one register, and its pointer moves on by
    /// the bytes of each register.
    /// </summary>
    private unsafe void ParseRegisters(ParsedTraceData ptd, IrdDevice ird, uint reg, int current_msg_data_pos,
                                       IrdTraceRegisterData.Direction direction, ArrayList result)
    {
      IrdTraceRegisterData trd;
      int start_pos;
      bool first = true;

      // One register per pass; the loop ends when all data bytes are used.
      while (current_msg_data_pos < ptd.data.Count)
      {
        if (first == false && ird.auto_increment == false)
        {
          throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_ADDITIONAL_DATA, ptd.i2c_address);
        }

        trd = new IrdTraceRegisterData();
        trd.i2c_address = ptd.i2c_address;
        trd.direction = direction;
        trd.reg = reg;
        // A write is looked up by the write sub-address, a read by the read sub-address.
        trd.reg_ird = FindRegister(ird, reg, direction == IrdTraceRegisterData.Direction.DIRECTION_TX);
        if (trd.reg_ird == null)
        {
          throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SUB_ADDR_INVALID, ptd.i2c_address);
        }

        start_pos = current_msg_data_pos;
        ParseData(ptd, trd, &current_msg_data_pos);
        // A register format without data bytes cannot take the bytes left.
        if (current_msg_data_pos == start_pos)
        {
          throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_ADDITIONAL_DATA, ptd.i2c_address);
        }

        if (result != null)
        {
          result.Add(trd);
        }

        if (ird.auto_increment == true)
        {
          // The pointer moves by bytes used, not by registers. Example: reg 0x10 in WORD format
          // uses 2 bytes, so the next register looked up is 0x12.
          reg += (uint)(current_msg_data_pos - start_pos);
          // Written to the table even when result is null, which is how a replay moves the
          // pointer.
          m_current_reg[ptd.i2c_address] = reg;
        }
        first = false;
      }
    }

    private void ParseSendReceiveByte(ParsedTraceData ptd, IrdDevice ird, IrdTraceRegisterData.Direction direction, ArrayList result)
    {
      IrdTraceRegisterData trd = new IrdTraceRegisterData();

      // The register has no sub-address: its one byte is the data.
      trd.i2c_address = ptd.i2c_address;
      trd.direction = direction;
      trd.reg = 0;
      trd.reg_ird = ird.GetSendReceiveByteRegister();
      // IsSendReceiveByte has already made sure there is exactly one data byte.
      trd.data.Add(ptd.data[0]);
      // The byte is valid only if it was acknowledged.
      trd.data_ok = ptd.NumberOfAckDataBytes > 0;

      if (result != null)
      {
        result.Add(trd);
      }
    }

    /// <summary>
    /// The description of the device a part addresses. A missing or not acknowledged address
    /// gives ERROR_I2C_ADDRESS, an address without IRD file ERROR_IRD_DESCRIPTION_NA.
    /// </summary>
    internal static IrdDevice GetIrdDevice(IrdMap ird_map, ParsedTraceData ptd)
    {
      IrdDevice ird;

      if (ptd.i2c_address_status == ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE)
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_I2C_ADDRESS, null);
      }
      if (ptd.i2c_address_status != ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK)
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_I2C_ADDRESS, ptd.i2c_address);
      }

      if (!ird_map.Contains(ptd.i2c_address))
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_IRD_DESCRIPTION_NA, ptd.i2c_address);
      }

      ird = ird_map.GetIrdDevice(ptd.i2c_address);
      if (ird == null)
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_IRD_DESCRIPTION_NA, ptd.i2c_address);
      }
      return ird;
    }

    /// <summary>
    /// The register with the given sub-address (or SMBus command code) for writing or for
    /// reading, or null.
    /// </summary>
    internal static IrdDevice.Register FindRegister(IrdDevice ird, uint reg, bool write)
    {
      // Returns the first register the enumeration yields that matches; access without an
      // available sub-address is skipped.
      foreach (IrdDevice.Register reg_ird in ird.registers.Values)
      {
        if (write == true && reg_ird.sub_addr_write_available == true && reg_ird.sub_addr_write == reg)
        {
          return reg_ird;
        }
        if (write == false && reg_ird.sub_addr_read_available == true && reg_ird.sub_addr_read == reg)
        {
          return reg_ird;
        }
      }
      return null;
    }

    private IrdTraceRegisterDataContainer ParseBackend(int combined_msg_index)
    {
      ArrayList triacer_data_lst;
      IrdTraceRegisterDataContainer out_result;
      ParsedTraceData ptd;
      int i;

      // Pointer state from another message must not leak into this one.
      m_current_reg.Clear();

      out_result = new IrdTraceRegisterDataContainer();
      out_result.combined_msg_index = combined_msg_index;
      triacer_data_lst = m_msgs.GetCompleteMessage(combined_msg_index);
      // store message in result
      out_result.parsed_msgs = triacer_data_lst;

      // A message is incomplete when its first part lacks a start condition or its last part lacks
      // a stop; then only ERROR_MSG_INCOMPLETE is reported.
      if (IsMessageComplete(out_result.parsed_msgs) == false)
      {
        out_result.parsed_registers.Add(new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_MSG_INCOMPLETE, null));
        return out_result;
      }

      try
      {
        // quick command parsing
        if (ParseQuickCommand(out_result.parsed_msgs, out_result.parsed_registers) == true)
        {
          return out_result;
        }
      }
      catch (IrdTraceRegisterError ex)
      {
        out_result.parsed_registers.Add(ex);
        return out_result;
      }

      // parse whole message
      for (i = 0; i < out_result.parsed_msgs.Count; i++)
      {
        // Error parts never get here, because the dispatcher handles messages containing them
        // first.
        ptd = (ParsedTraceData)out_result.parsed_msgs[i];
        // An error in one part is recorded and the next part is still parsed. Registers added
        // before the error stay in the list, and so does any pointer change.
        try
        {
          // A part with any other data direction adds nothing.
          switch (ptd.data_direction)
          {
            case ParsedTraceData.DataDirection.DIRECTION_TX:
              ParseTxSubmessage(ptd, out_result.parsed_registers);
              break;
            case ParsedTraceData.DataDirection.DIRECTION_RX:
              ParseRxSubmessage(ptd, out_result.parsed_registers, combined_msg_index);
              break;
          }
        }
        catch (IrdTraceRegisterError ex)
        {
          out_result.parsed_registers.Add(ex);
        }
      }

      return out_result;
    }

    /// <summary>
    /// Reads the sub-address (register) from the start of the message data
    /// and advances the current data position past it.
    /// </summary>
    private unsafe uint ParseRegister(ParsedTraceData msg, IrdDevice ird, int* current_msg_data_pos)
    {
      uint reg;

      // The length check comes before the acknowledge check, so a short and unacknowledged
      // sub-address reports ERROR_SUB_ADDR_INCOMPLETE.
      if (msg.data.Count < ird.sub_addr_width)
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SUB_ADDR_INCOMPLETE,
                                        msg.i2c_address);
      }

      if (msg.NumberOfAckDataBytes < ird.sub_addr_width)
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_SUB_ADDR_NACK,
                                        msg.i2c_address);
      }

      reg = 0;
      // Example: width 2 with data [0x12, 0x34] gives 0x1234 big-endian or 0x3412 little-endian,
      // and position 2. Any other width leaves reg 0 and the position unchanged.
      switch (ird.sub_addr_width)
      {
        case 1:
          {
            (*current_msg_data_pos)++;
            reg = msg.data[0];
            break;
          }
        case 2:
          {
            (*current_msg_data_pos) += 2;
            if (ird.sub_addr_byte_ordering == IrdDevice.ByteOrdering.LITTLE_ENDIAN)
            {
              reg = ((uint)msg.data[1] << 8) +
                    (uint)msg.data[0];
            }
            else
            {
              reg = ((uint)msg.data[0] << 8) +
                    (uint)msg.data[1];
            }
            break;
          }
        case 4:
          {
            (*current_msg_data_pos) += 4;
            if (ird.sub_addr_byte_ordering == IrdDevice.ByteOrdering.LITTLE_ENDIAN)
            {
              reg = ((uint)msg.data[3] << 24) +
                    ((uint)msg.data[2] << 16) +
                    ((uint)msg.data[1] << 8) +
                    (uint)msg.data[0];
            }
            else
            {
              reg = ((uint)msg.data[0] << 24) +
                    ((uint)msg.data[1] << 16) +
                    ((uint)msg.data[2] << 8) +
                    (uint)msg.data[3];
            }
            break;
          }
      }

      return reg;
    }

    private unsafe void ParseData(ParsedTraceData msg, IrdTraceRegisterData result, int* current_msg_data_pos)
    {
      try
      {
        //
        // Switch on the 'now formated' ird registers description data format (Byte, Word, Dword).
        // This format field is found in the IrdMapDescription.xml mapping file. 
        // It remains a subjectif element of mapping for complex registers with heterogenious bitfields (16 or Dword register wide)
        //
        switch (result.reg_ird.format)
        {
          case IrdDevice.Register.Format.BYTE:
            {
              // data_ok is cleared when any byte of the register lies beyond the acknowledged
              // bytes. Example: WORD at position 2 with 3 acknowledged bytes gives 2 + 1 >= 3, so
              // it is cleared.
              if (*current_msg_data_pos >= msg.NumberOfAckDataBytes)
              {
                result.data_ok = false;
              }

              result.data.Add(msg.data[*current_msg_data_pos]);
              (*current_msg_data_pos)++;
              break;
            }
          case IrdDevice.Register.Format.WORD:
            {
              if (((*current_msg_data_pos) + 1) >= msg.NumberOfAckDataBytes)
              {
                result.data_ok = false;
              }

              for (int i = 0; i < 2; i++)
              {
                result.data.Add(msg.data[*current_msg_data_pos]);
                (*current_msg_data_pos)++;
              }

              break;
            }
          case IrdDevice.Register.Format.DWORD:
            {
              if (((*current_msg_data_pos) + 3) >= msg.NumberOfAckDataBytes)
              {
                result.data_ok = false;
              }
              for (int i = 0; i < 4; i++)
              {
                result.data.Add(msg.data[*current_msg_data_pos]);
                (*current_msg_data_pos)++;
              }

              break;
            }
        }
      }

      catch (ArgumentOutOfRangeException)
      {
        // Running past the end of the data ends the register as incomplete; the partly filled
        // entry is not added to the results.
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_DATA_INCOMPLETE, msg.i2c_address);
      }
    }

    /// <summary>
    /// Restores the register pointer of i2c_addr before a read by replaying earlier traffic to that
    /// address, with no results collected.
    /// </summary>
    private void SearchAddrPointer(int combined_msg_index, I2cAddress i2c_addr)
    {
      ParsedTraceData ptd;
      ArrayList triacer_data_lst;
      int i;
      bool found = false;

      // find last message with given address
      i = combined_msg_index - 1;
      // Walks back from the message before the current one to the most recent message that has a
      // part for this address.
      while (i >= 0)
      {
        triacer_data_lst = m_msgs.GetCompleteMessage(i);
        for (int j = 0; j < triacer_data_lst.Count; j++)
        {
          ptd = triacer_data_lst[j] as ParsedTraceData;
          if (ptd != null && ptd.i2c_address == i2c_addr)
          {
            found = true;
            break;
          }
        }
        if (found)
        {
          break;
        }
        i--;
      }

      // i is -1 when no earlier message uses the address; the pointer then stays unknown.
      if (i != -1)
      {
        // process all message starting from position where the address was last used
        for (int k = i; k < combined_msg_index; k++)
        {
          // Messages after i have no part for this address, so only message i's parts change the
          // pointer.
          triacer_data_lst = m_msgs.GetCompleteMessage(k);
          for (int j = 0; j < triacer_data_lst.Count; j++)
          {
            ptd = triacer_data_lst[j] as ParsedTraceData;
            if (ptd != null && ptd.i2c_address == i2c_addr)
            {
              try
              {
                switch (ptd.data_direction)
                {
                  case ParsedTraceData.DataDirection.DIRECTION_TX:
                    ParseTxSubmessage(ptd, null);
                    break;
                  case ParsedTraceData.DataDirection.DIRECTION_RX:
                    // Index -1 stops the replayed read from searching again. A read with no
                    // earlier write in message i therefore throws here, and the pointer stays
                    // unknown.
                    ParseRxSubmessage(ptd, null, -1);
                    break;
                }
              }
              catch (Exception)
              {
                // The first failing part ends the replay and keeps whatever pointer has been set
                // so far.
                return;
              }
            }
          }
        }
      }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    private bool ParseQuickCommand(ArrayList msgs, ArrayList results)
    {
      IrdDevice.Register reg;
      IrdDevice ird;
      IrdTraceRegisterData trd;
      ParsedTraceData ptd;

      // A quick command is a single part with start and stop conditions and no data bytes.
      if (msgs.Count != 1)
      {
        // That's not a quick command.
        return false;
      }

      // Pull the ParsedTraceData out from the first element of the ArrayList
      ptd = msgs[0] as ParsedTraceData;

      if (ptd.start_cond == false)
      {
        // There should always be a start...
        return false;
      }

      if (ptd.stop_cond == false)
      {
        // There should always be a stop...
        return false;
      }

      if (ptd.data.Count > 0)
      {
        // Quick commands have no data.
        return false;
      }

      // Same address and description checks as GetIrdDevice; the exceptions are caught in
      // ParseBackend.
      if (ptd.i2c_address_status == ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_NOT_AVAILABLE)
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_I2C_ADDRESS, null);
      }
      if (ptd.i2c_address_status != ParsedTraceData.I2cAddressStatus.I2C_ADDRESS_OK)
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_I2C_ADDRESS, ptd.i2c_address);
      }

      if (!m_ird_map.Contains(ptd.i2c_address))
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_IRD_DESCRIPTION_NA, ptd.i2c_address);
      }

      ird = m_ird_map.GetIrdDevice(ptd.i2c_address);
      if (ird == null)
      {
        throw new IrdTraceRegisterError(IrdTraceRegisterError.Error.ERROR_IRD_DESCRIPTION_NA, ptd.i2c_address);
      }

      // Look for quick command register in the device description file.
      reg = ird.GetQuickCommandRegister();
      // Without a quick command register the message is parsed as ordinary parts instead.
      if (reg == null)
      {
        return false;
      }

      trd = new IrdTraceRegisterData();
      trd.i2c_address = ptd.i2c_address;
      // The read/write direction of the address byte is the only information a quick command
      // carries.
      switch (ptd.data_direction)
      {
        case ParsedTraceData.DataDirection.DIRECTION_TX:
          trd.direction = IrdTraceRegisterData.Direction.DIRECTION_TX;
          break;
        case ParsedTraceData.DataDirection.DIRECTION_RX:
          trd.direction = IrdTraceRegisterData.Direction.DIRECTION_RX;
          break;
      }
      trd.reg = 0;
      trd.reg_ird = reg;

      results.Add(trd);

      return true;
    }

    /// <summary>
    /// A part counts as send or receive byte only when it begins with a start condition, holds
    /// exactly one data byte and its device describes such a register.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    private bool IsSendReceiveByte(ParsedTraceData msg, IrdDevice ird_device)
    {
      if (msg.start_cond == false)
      {
        return false;
      }

      if (msg.data.Count != 1)
      {
        return false;
      }

      return ird_device.GetSendReceiveByteRegister() is null ? false : true;
    }

    /// <summary>
    /// An empty message counts as incomplete.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    private bool IsMessageComplete(ArrayList msgs)
    {
      ParsedTraceData ptd;

      if (msgs.Count < 1)
      {
        return false;
      }

      ptd = msgs[0] as ParsedTraceData;
      if (ptd.start_cond == false)
      {
        return false;
      }

      ptd = msgs[msgs.Count - 1] as ParsedTraceData;
      return ptd.stop_cond;
    }
  }
}
