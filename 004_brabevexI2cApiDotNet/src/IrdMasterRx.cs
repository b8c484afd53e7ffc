/*
 * Reads a device's registers over I2C or SMBus and decodes the named values in the caller's
 * message from the bytes read. TransferData runs one fixed sequence. It looks up the device for
 * the message address and collects the registers its values draw from. It builds one bus message
 * per register, sends them, turns each reply into a byte list, and then cuts each value's bits out
 * of those lists. One Hashtable is rebuilt at each stage: first register name to null, then
 * Register object to bus message, then Register object to bytes. I2C lists go through the board's
 * Master and SMBus messages through a SmbMaster made here.
 */
using System;
using System.Collections;

namespace brabevex.I2cApi.DotNet
{
	internal sealed partial class IrdMasterRx
	{
		/// <summary>
		/// The SMBus master is built per instance from the same board whose Master carries the I2C
		/// message lists.
		/// </summary>
		public IrdMasterRx(Board board, IrdMap ird_map)
		{
			m_master = board.Master;
			m_ird_map = ird_map;
			m_master_smb = new SmbMaster(board);
		}

		public void TransferData(IrdMasterMessageRx msg)
		{
			IrdDevice ird_device = m_ird_map.GetIrdDevice(msg.Address);

			Hashtable registers = FindRxRegisters(msg, ird_device);

			// bus_type 0 selects the I2C path and any other value selects SMBus. The same test at
			// the conversion step must agree, so each table entry is cast back to the kind of
			// message it was built as.
			ArrayList messages;
			if ((int)ird_device.bus_type == 0)
			{
				// Passed by ref because the builder swaps the name-keyed table for one keyed by
				// Register object that holds that register's message.
				messages = CreateI2cMasterMsgsFromRegisters(ref registers, ird_device, msg.Address);
			}
			else
			{
				messages = CreateSmbMasterMsgsFromRegisters(ref registers, ird_device, msg.Address);
			}
			TransferMasterMsgs(messages);
			if ((int)ird_device.bus_type == 0)
			{
				// After the transfer the messages hold the bytes read. Conversion replaces the
				// table again, now mapping Register to ArrayListByte, which is the form the
				// parsers index.
				registers = ConvertI2cMsgToArray(registers);
			}
			else
			{
				registers = ConvertSmbMsgToArray(registers);
			}

			IrdMaster.ValueGroups.ValueGroup value_group = msg.ValueGroup;
			// i indexes both the value group and the message's data slots, so result i belongs to
			// value i.
			int i = 0;
			if (0 < value_group.Count)
			{
				IrdMaster.ValueGroups.ValueGroup.Value val;
				do
				{
					val = value_group[i];
					IrdDevice.Type value_type = val.Type;
					// A value whose type matches none of the four checks gets no result set.
					if (value_type is IrdDevice.TypeInt)
					{
						msg.set_DataAsUInt(i, ParseUInt32(registers, val, ird_device));
					}
					else if (value_type is IrdDevice.TypeString)
					{
						msg.set_DataAsString(i, ParseString(registers, val, ird_device));
					}
					else if (value_type is IrdDevice.TypeArray)
					{
						msg.set_DataAsArray(i, ParseArray(registers, val, ird_device));
					}
					else if (value_type is IrdDevice.TypeAscii)
					{
						// An ASCII value goes through the integer rules, offset and BCD included,
						// and is then cast to char.
						msg.set_DataAsAscii(i, (char)ParseUInt32(registers, val, ird_device));
					}
					i++;
				} while (i < value_group.Count);
			}
		}

		////////////////////////////////////////////////////////////
		/// <summary>
		/// Finds the registers needed to parse the i2c messages
		/// </summary>
		/// <returns>HashTable with the register names as keys</returns>
		private Hashtable FindRxRegisters(IrdMasterMessageRx msg, IrdDevice ird_device)
		{
			int i;
			IrdDevice.Value val;
			IrdMaster.ValueGroups.ValueGroup value_group;
			// Keys are the register names taken from each value's sources, with null values until
			// the builder replaces the table. A register shared by several values or sources is
			// added once, since Hashtable.Add throws on a duplicate key.
			Hashtable reg = new Hashtable();

			value_group = msg.ValueGroup;
			i = 0;
			if (0 < value_group.Count)
			{
				do
				{
					val = value_group[i].IrdValue;
					int j = 0;
					if (0 < val.sources.Count)
					{
						do
						{
							IrdDevice.Value.Source source = val.sources[j] as IrdDevice.Value.Source;
							if (!reg.Contains(source.reg))
							{
								reg.Add(source.reg, null);
							}
							j++;
						} while (j < val.sources.Count);
					}
					i++;
				} while (i < value_group.Count);
			}
			return reg;
		}

		/// <summary>
		/// As a side effect, the passed hashtable is replaced with registers with SmbMasterMessage values
		/// </summary>
		private ArrayList CreateSmbMasterMsgsFromRegisters(ref Hashtable reg, IrdDevice ird_device, I2cAddress i2c_addr)
		{
			SmbMasterMessage smb_msg = null;
			ArrayList msgs = new ArrayList();
			// The caller's table is only enumerated. The new table made next is what the ref
			// parameter hands back.
			Hashtable reg_org = reg;
			reg = new Hashtable();
			IDictionaryEnumerator enumerator = reg_org.GetEnumerator();
			if (enumerator.MoveNext() == true)
			{
				do
				{
					// The name key is resolved to the device's Register object, which becomes the
					// new key. The parsers later reach the bytes by looking up the same object
					// through ird_device.registers.
					IrdDevice.Register register = ird_device.registers[enumerator.Key] as IrdDevice.Register;
					// EMPTY and DWORD registers get no message of their own
					smb_msg = null;
					switch (register.format)
					{
						case IrdDevice.Register.Format.QUICK_CMD:
							smb_msg = new SmbMasterMessageQuickCommand(i2c_addr, false);
							break;
						case IrdDevice.Register.Format.EMPTY:
							break;
						case IrdDevice.Register.Format.SEND_RECV_BYTE:
							smb_msg = new SmbMasterMessageReceiveByte(i2c_addr, ird_device.pec_support);
							break;
						case IrdDevice.Register.Format.BYTE:
							smb_msg = new SmbMasterMessageReadByte(i2c_addr, (byte)register.sub_addr_read, ird_device.pec_support);
							break;
						case IrdDevice.Register.Format.WORD:
							smb_msg = new SmbMasterMessageReadWord(i2c_addr, (byte)register.sub_addr_read, ird_device.pec_support);
							break;
						case IrdDevice.Register.Format.DWORD:
							break;
						case IrdDevice.Register.Format.SMB_BLOCK:
							smb_msg = new SmbMasterMessageBlockRead(i2c_addr, (byte)register.sub_addr_read, ird_device.pec_support);
							break;
					}
					// A null message is still added to both the list and the table.
					// TransferMasterMsgs passes over it because it matches neither cast, and
					// ConvertSmbMsgToArray gives its register an empty byte list.
					msgs.Add(smb_msg);
					reg.Add(register, smb_msg);
				} while (enumerator.MoveNext() == true);
			}
			return msgs;
		}

		/// <summary>
		/// Messages go out one at a time in list order. That order follows the Hashtable's
		/// enumeration, so registers are read in no set order. MasterMessageList entries go to the
		/// I2C master and SmbMasterMessage entries to the SMBus master; anything else, null
		/// included, is passed over.
		/// </summary>
		private void TransferMasterMsgs(ArrayList msgs)
		{
			int i = 0;
			if (0 < msgs.Count)
			{
				do
				{
					MasterMessageList mm_list = msgs[i] as MasterMessageList;
					if (mm_list != null)
					{
						m_master.TransferData(mm_list);
					}
					else
					{
						SmbMasterMessage smb_msg = msgs[i] as SmbMasterMessage;
						if (smb_msg != null)
						{
							m_master_smb.TransferData(smb_msg);
						}
					}
					i++;
				} while (i < msgs.Count);
			}
		}

		/// <summary>
		/// For I2C, SEND_RECV_BYTE takes the Data of its list's first message and BYTE, WORD and
		/// DWORD take that of the second. QUICK_CMD gets a new empty list.
		/// </summary>
		private Hashtable ConvertI2cMsgToArray(Hashtable regs)
		{
			ArrayListByte array = null;
			IDictionaryEnumerator enumerator = regs.GetEnumerator();
			Hashtable array_regs = new Hashtable();
			if (enumerator.MoveNext() == true)
			{
				do
				{
					IrdDevice.Register reg = enumerator.Key as IrdDevice.Register;
					MasterMessageList mm_list = enumerator.Value as MasterMessageList;
					switch (reg.format)
					{
						case IrdDevice.Register.Format.QUICK_CMD:
							array = new ArrayListByte();
							break;
						case IrdDevice.Register.Format.SEND_RECV_BYTE:
							array = mm_list.GetItemAsMasterMessage(0).Data;
							break;
						case IrdDevice.Register.Format.EMPTY:
							break;
						case IrdDevice.Register.Format.BYTE:
						case IrdDevice.Register.Format.WORD:
						case IrdDevice.Register.Format.DWORD:
							array = mm_list.GetItemAsMasterMessage(1).Data;
							break;
					}
					array_regs.Add(reg, array);
				} while (enumerator.MoveNext() == true);
			}
			return array_regs;
		}

		/// <summary>
		/// Since two SmbMasterMessages are created for each register once data is read it gets stuffed into one register array.
		/// </summary>
		private Hashtable ConvertSmbMsgToArray(Hashtable regs)
		{
			ArrayListByte array = null;
			IDictionaryEnumerator enumerator = regs.GetEnumerator();
			Hashtable array_regs = new Hashtable();
			if (enumerator.MoveNext() == true)
			{
				do
				{
					IrdDevice.Register reg = enumerator.Key as IrdDevice.Register;
					SmbMasterMessage smb_msg = enumerator.Value as SmbMasterMessage;
					// Each register starts from a fresh empty list, so QUICK_CMD, EMPTY and DWORD
					// registers map to zero bytes.
					array = new ArrayListByte();
					switch (reg.format)
					{
						case IrdDevice.Register.Format.QUICK_CMD:
							break;
						case IrdDevice.Register.Format.EMPTY:
							break;
						case IrdDevice.Register.Format.SEND_RECV_BYTE:
							SmbMasterMessageReceiveByte smb_recv_byte = smb_msg as SmbMasterMessageReceiveByte;
							array.Add(smb_recv_byte.Data);
							break;
						case IrdDevice.Register.Format.BYTE:
							SmbMasterMessageReadByte smb_read_byte = smb_msg as SmbMasterMessageReadByte;
							array.Add(smb_read_byte.Data);
							break;
						case IrdDevice.Register.Format.WORD:
							SmbMasterMessageReadWord smb_read_word = smb_msg as SmbMasterMessageReadWord;
							// The word is stored low byte first, so Data 0x1234 gives [0x34, 0x12]
							// and byte index 0 of a source is the low byte.
							array.Add((byte)(smb_read_word.Data));
							array.Add((byte)(smb_read_word.Data >> 8));
							break;
						case IrdDevice.Register.Format.DWORD:
							break;
						case IrdDevice.Register.Format.SMB_BLOCK:
							// A block read keeps the message's own list in place of the fresh one.
							array = (smb_msg as SmbMasterMessageBlockRead).Data;
							break;
					}
					array_regs.Add(reg, array);
				} while (enumerator.MoveNext() == true);
			}
			return array_regs;
		}

		////////////////////////////////////////////////////////////
		private uint DecodeBcd(uint val)
		{
			// Each of the eight nibbles, lowest first, counts as one decimal digit. For example,
			// 0x1234 gives 4 + 3*10 + 2*100 + 1*1000 = 1234. A nibble above 9 is not rejected and
			// simply adds its value times its place.
			uint bcd = 0;
			uint mul = 1;
			uint i = 0;
			do
			{
				bcd += ((val >> (int) i) & 0xf) * mul;
				mul *= 10;
				i += 4;
			} while (i < 8 * sizeof(uint));
			return bcd;
		}

		/// <summary>
		/// Given an IrdRegister which contains UInt32 value ranges, parse the IrdMasterMessage obj for the associated register data.
		/// </summary>
		private uint ParseUInt32(Hashtable regs, IrdMaster.ValueGroups.ValueGroup.Value val, IrdDevice ird_device)
		{
			uint val_curr_bit;
			uint val_stop_bit;
			uint val_stop_byte;
			uint value = 0;
			IrdDevice.Value.Source source;
			IrdDevice.Value ird_val = (IrdDevice.Value) val.IrdValue;
			uint i;
			int j;
			uint value_size_bit = 0;

			// The bits of all sources are packed into value from bit 0 upward in source order.
			// value_size_bit counts the bits placed so far and carries over from one source to the
			// next.
			j = 0;
			if (0 < ird_val.sources.Count)
			{
				do
				{
					source = ird_val.sources[j] as IrdDevice.Value.Source;
					IrdDevice.Register register = ird_device.registers[source.reg] as IrdDevice.Register;
					ArrayListByte array = regs[register] as ArrayListByte;

					// The source's stop byte is capped by the register width: 0 for BYTE, 1 for
					// WORD and 3 for DWORD. SEND_RECV_BYTE and unlisted formats keep the source's
					// own stop byte.
					val_stop_byte = source.stop_byte;
					switch (register.format)
					{
						case IrdDevice.Register.Format.QUICK_CMD:
						case IrdDevice.Register.Format.EMPTY:
							val_stop_byte = uint.MaxValue;
							break;
						case IrdDevice.Register.Format.SEND_RECV_BYTE:
							break;
						case IrdDevice.Register.Format.BYTE:
							val_stop_byte = System.Math.Min(val_stop_byte, (uint) 0);
							break;
						case IrdDevice.Register.Format.WORD:
							val_stop_byte = System.Math.Min(val_stop_byte, (uint) 1);
							break;
						case IrdDevice.Register.Format.DWORD:
							val_stop_byte = System.Math.Min(val_stop_byte, (uint) 3);
							break;
					}
					i = source.start_byte;
					if (i <= val_stop_byte)
					{
						do
						{
							// Only the first byte starts at start_bit and only the last stops at
							// stop_bit (capped at 7); bytes between are taken whole. For example,
							// start byte 0 bit 4 and stop byte 1 bit 3 over [0xAB, 0xCD] take 0xA
							// and then 0xD, giving 0xDA.
							if (i > source.start_byte)
							{
								val_curr_bit = 0;
							}
							else
							{
								val_curr_bit = source.start_bit;
							}
							if (i < val_stop_byte)
							{
								val_stop_bit = 7;
							}
							else
							{
								val_stop_bit = System.Math.Min(source.stop_bit, 7);
							}

							byte v = array[(int) i];
							for (; val_curr_bit <= val_stop_bit; val_curr_bit++, value_size_bit++)
							{
								if ((((v >> (byte) val_curr_bit) & 0x01) == 0x01))
								{
									value |= ((uint) ((uint) ((uint) (1 << (int) value_size_bit)) & 0xffffffff));
								}
							}
						} while (++i <= val_stop_byte);
					}
				} while (++j < ird_val.sources.Count);
			}
			// The offset is removed from the raw bits before any BCD decoding, so a BCD value's
			// offset is counted in raw nibble terms.
			value -= (uint) (ird_val.offset);
			if (ird_val.bcd == true)
			{
				value = DecodeBcd(value);
			}
			return value;
		}

		/// <summary>
		/// Given an IrdValue which contains string value ranges, parse the IrdMasterMessage obj for the associated register data.
		/// </summary>
		private String ParseString(Hashtable regs, IrdMaster.ValueGroups.ValueGroup.Value val, IrdDevice ird_device)
		{
			uint val_curr_bit;
			uint val_stop_bit;
			uint val_stop_byte;
			byte ch = 0;
			IrdDevice.Value.Source source;
			int i;
			IrdDevice.Value ird_value = (IrdDevice.Value) val.IrdValue;
			uint j;
			int k;
			uint val_start_bit;
			ArrayListByte array;
			IrdDevice.Register register;
			System.Text.StringBuilder value = new System.Text.StringBuilder();
			i = 0;
			byte v;
			// A character is element_width bits wide, at most 8, and ch_end_bit is the index of
			// its last bit.
			int ch_end_bit = System.Math.Min(ird_value.element_width - 1, 7);

			ch = 0;
			k = 0;
			if (0 < ird_value.sources.Count)
			{
				do
				{
					source = ird_value.sources[k] as IrdDevice.Value.Source;
					register = ird_device.registers[source.reg] as IrdDevice.Register;
					array = regs[register] as ArrayListByte;
					// The stop byte is kept within the bytes actually read, so a source that
					// reaches past a short reply stops at its last byte. An empty list gives 0.
					if (array.Count == 0)
					{
						val_stop_byte = 0;
					}
					else
					{
						val_stop_byte = System.Math.Min((uint)(array.Count - 1), source.stop_byte);
					}
					switch (register.format)
					{
						case IrdDevice.Register.Format.QUICK_CMD:
						case IrdDevice.Register.Format.EMPTY:
							val_stop_byte = uint.MaxValue;
							break;
						case IrdDevice.Register.Format.SEND_RECV_BYTE:
							break;
						case IrdDevice.Register.Format.BYTE:
							val_stop_byte = System.Math.Min(val_stop_byte, 0U);
							break;
						case IrdDevice.Register.Format.WORD:
							val_stop_byte = System.Math.Min(val_stop_byte, 1U);
							break;
						case IrdDevice.Register.Format.DWORD:
							val_stop_byte = System.Math.Min(val_stop_byte, 3U);
							break;
					}
					j = source.start_byte;
					if (j <= val_stop_byte)
					{
						do
						{
							if (j > source.start_byte)
							{
								val_start_bit = 0;
							}
							else
							{
								val_start_bit = source.start_bit;
							}
							if (j < val_stop_byte)
							{
								val_stop_bit = 7;
							}
							else
							{
								val_stop_bit = System.Math.Min(source.stop_bit, 7);
							}
							v = array[(int)j];
							for (val_curr_bit = val_start_bit; val_curr_bit <= val_stop_bit; val_curr_bit++)
							{
								// Bits fill ch from bit 0, and i carries across bytes and sources,
								// so one character may span both. With width 8, bytes [0x41, 0x42,
								// 0x00] give "AB".
								ch |= (byte)(((v >> (byte) val_curr_bit) & 0x01) << i);
								if (i < ch_end_bit)
								{
									i++;
								}
								else
								{
									// An all-zero character ends the string, and this check comes
									// before the offset is applied. Leftover bits that do not fill
									// a whole character are dropped.
									if (ch == 0)
									{
										return value.ToString();
									}
									ch -= (byte) (ird_value.offset);
									value.Append(Convert.ToChar(ch));
									i = 0;
									ch = 0;
								}
							}
						} while (++j <= val_stop_byte);
					}
				} while (++k < ird_value.sources.Count);
			}
			return value.ToString();
		}

		/// <summary>
		/// Given an IrdValue which contains array value ranges, parse the IrdMasterMessage obj for the associated register data.
		/// </summary>
		private ArrayListByte ParseArray(Hashtable regs, IrdMaster.ValueGroups.ValueGroup.Value val, IrdDevice ird_device)
		{
			ArrayListByte output = new ArrayListByte();
			uint val_curr_bit;
			uint val_stop_bit;
			uint val_stop_byte;
			IrdDevice.Value.Source source;
			int i;
			IrdDevice.Value value = (IrdDevice.Value) val.IrdValue;
			uint j;
			int k;
			uint val_start_bit;
			byte val_out_byte;
			ArrayListByte array;
			IrdDevice.Register register;

			i = 0;
			byte v;
			// Works like ParseString except that every complete element is kept, zeros included,
			// and the output holds one byte per element.
			int val_out_end_bit = System.Math.Min(value.element_width - 1, 7);
			val_out_byte = 0;

			k = 0;
			if (0 < value.sources.Count)
			{
				do
				{
					source = value.sources[k] as IrdDevice.Value.Source;
					register = ird_device.registers[source.reg] as IrdDevice.Register;
					array = regs[register] as ArrayListByte;
					if (array.Count == 0)
					{
						val_stop_byte = 0;
					}
					else
					{
						val_stop_byte = System.Math.Min((uint)(array.Count - 1), source.stop_byte);
					}
					switch (register.format)
					{
						case IrdDevice.Register.Format.QUICK_CMD:
						case IrdDevice.Register.Format.EMPTY:
							val_stop_byte = uint.MaxValue;
							break;
						case IrdDevice.Register.Format.SEND_RECV_BYTE:
							break;
						case IrdDevice.Register.Format.BYTE:
							val_stop_byte = System.Math.Min(val_stop_byte, 0U);
							break;
						case IrdDevice.Register.Format.WORD:
							val_stop_byte = System.Math.Min(val_stop_byte, 1U);
							break;
						case IrdDevice.Register.Format.DWORD:
							val_stop_byte = System.Math.Min(val_stop_byte, 3U);
							break;
					}
					j = source.start_byte;
					if (j <= val_stop_byte)
					{
						do
						{
							if (j > source.start_byte)
							{
								val_start_bit = 0;
							}
							else
							{
								val_start_bit = source.start_bit;
							}
							if (j < val_stop_byte)
							{
								val_stop_bit = 7;
							}
							else
							{
								val_stop_bit = System.Math.Min(source.stop_bit, 7);
							}
							v = array[(int) j];
							for (val_curr_bit = val_start_bit; val_curr_bit <= val_stop_bit; val_curr_bit++)
							{
								val_out_byte |= (byte)(((v >> (byte)val_curr_bit) & 0x01) << i);
								if (i < val_out_end_bit)
								{
									i++;
								}
								else
								{
									// The offset is subtracted in byte arithmetic, so results wrap
									// mod 256. With width 4, byte 0x3C read over bits 0 to 7 gives
									// 0x0C and then 0x03.
									output.Add((byte)(val_out_byte - value.offset));
									i = 0;
									val_out_byte = 0;
								}
							}
						} while (++j <= val_stop_byte);
					}
				} while (++k < value.sources.Count);
			}
			return output;
		}

		/// <summary>
		/// m_master takes the I2C message lists, m_master_smb the SMBus messages, and m_ird_map
		/// supplies the device description for each address.
		/// </summary>
		private Master m_master;
		private SmbMaster m_master_smb;
		private IrdMap m_ird_map;
	}
}
