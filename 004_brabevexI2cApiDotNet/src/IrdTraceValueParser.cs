using System;
using System.Globalization;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace brabevex.I2cApi.DotNet
{
	internal sealed partial class IrdTraceValueParser
	{
		private IrdTraceRegisterParser m_ird_parser;
		private Cache m_cache;
		private IrdMap m_ird_map;
		private CultureInfo m_culture;

		public IrdTraceValueParser(ParsedTracerMessageList msgs, IrdMap ird_map, HardwareInfo hwinfo)
		{
			m_ird_map = ird_map;
			m_ird_parser = new IrdTraceRegisterParser(msgs, ird_map, hwinfo);
			m_cache = new Cache();
			// A fixed culture keeps formatting the same whatever the machine's locale is.
			m_culture = new CultureInfo("en-GB");
		}

		/// <summary>
		/// Get the data from the parsed Tracerregisters.
		/// </summary>
		/// <param name="combined_msg_index"></param>
		/// <returns></returns>
		public IrdTraceValueDataContainer Parse(int combined_msg_index)
		{
			IrdTraceValueDataContainer result = new IrdTraceValueDataContainer();

			result.combined_msg_index = combined_msg_index;

			// parse the registers;
			IrdTraceRegisterDataContainer register_data = m_ird_parser.Parse(combined_msg_index);
			result.parsed_raw_msgs = register_data.parsed_msgs;
			result.parsed_registers = register_data.parsed_registers;
			result.start_timestamp = register_data.start_timestamp;
			result.stop_timestamp = register_data.stop_timestamp;

			// The register timestamps and lists must be copied into the result first, because
			// ParseBackend reads parsed_registers from it.
			ParseBackend(result);

			return result;
		}

		/// <summary>
		/// The register datas are in a very raw form, so the first step must be to parse the 
		/// registers based on the ird file, which tell, what bits are for, what commands are allowed,
		/// who of them may be downloaded and allthesr things.
		/// 
		/// That's done by generating a new array list, with new objects on it, that all know whats inside.
		/// These objects are called sources in this case.
		/// 
		/// </summary>
		/// <param name="parsed_registers"></param>
		/// <returns></returns>
		private ArrayList ParseSources(ArrayList parsed_registers)
		{
			ArrayList sources = new ArrayList();

			IrdTraceRegisterData register;
			IrdDevice ird;
			ArrayList values;

			for (int i = 0; i < parsed_registers.Count; i++)
			{
				register = parsed_registers[i] as IrdTraceRegisterData;
				if (register == null)
				{
					// its an error and can be added without change
					sources.Add(parsed_registers[i]);
				}
				else
				{
					// The returned device is used without a null check, so every traced address
					// must exist in the ird map.
					ird = m_ird_map.GetIrdDevice(register.i2c_address);
					// get the values for this register from the ird
					values = ird.GetValuesByRegister(register.reg_ird.id);
					for (int j = 0; j < values.Count; j++)
					{
						IrdDevice.Type type;
						IrdDevice.Type type_add = null;
						IrdDevice.Value value = values[j] as IrdDevice.Value;
						type = ird.types[value.type_name] as IrdDevice.Type;
						IrdDevice.TypeString type_string = type as IrdDevice.TypeString;
						if (type_string != null)
						{
							// string with additional charmap
							type_add = ird.types[type_string.allowed_ascii] as IrdDevice.Type;
						}
						AddRegisterToSourcesList(sources, value, type, type_add, register);
					}
				}

			}
			return sources;
		}

		private void AddRegisterToSourcesList(ArrayList sources, IrdDevice.Value value, IrdDevice.Type type, IrdDevice.Type type_add, IrdTraceRegisterData reg)
		{
			int i;
			Sources available_source = null;
			// try to find the source in the list sources
			for (i = sources.Count - 1; i >= 0; i--)
			{
				available_source = sources[i] as Sources;
				if (available_source == null)
					break;
				// The same value from a different I2C address is a separate device and must not be
				// merged.
				if (available_source.value == value)
				{
					IrdTraceRegisterData reg_available_source = available_source.registers[0] as IrdTraceRegisterData;
					if (reg_available_source.i2c_address.Equals(reg.i2c_address))
					{
						break;
					}
				}
			}

			// now check for doubles in the same source
			if ((i >= 0) && (available_source != null))
			{
				IrdTraceRegisterData reg_available_source = available_source.registers[0] as IrdTraceRegisterData;
				if (reg_available_source.direction != reg.direction)
					available_source = null;
				else
				{
					for (int j = 0; j < available_source.registers.Count; j++)
					{
						IrdTraceRegisterData reg_in_source = available_source.registers[j] as IrdTraceRegisterData;
						if (reg_in_source.reg == reg.reg)
						{
							available_source = null;
							break;
						}
					}
				}
			}

			// when not found, not the same direction or already inside
			if ((i == -1) || (available_source == null))
			{
				available_source = new Sources();
				available_source.value = value;
				available_source.type = type;
				available_source.type_add = type_add;
				sources.Add(available_source);
			}

			// insert register to source
			available_source.registers.Add(reg);
		}

		/// <summary>
		/// This is only used to decode a BCD value to an int. 
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		private uint DecodeBcd(uint val)
		{
			uint result = 0;
			uint factor = 1;

			// Each 4-bit nibble is one decimal digit, lowest nibble first, over all 32 bits.
			// Example: 0x1234 gives 4*1 + 3*10 + 2*100 + 1*1000 = 1234. A nibble above 9 is not
			// rejected and adds its raw value times its factor.
			for (uint bcd_base = 0; bcd_base < sizeof(uint) * 8; bcd_base = bcd_base + 4)
			{
				result = (((val >> (int)bcd_base) & 0xf) * factor) + result;
				factor = factor * 10;
			}
			return result;
		}
		/// <summary>
		/// Merge the data within the registers based on the ird file crieterias 
		/// and interpret it as it's stated within the data string filed from the ird file.
		/// </summary>
		/// <param name="sources"></param>
		/// <param name="data_complete"></param>
		/// <returns></returns>
		private string InterpretRegistersAsString(Sources sources, out bool data_complete, ArrayList involved_registers)
		{
			IrdTraceRegisterData source_reg = null;
			data_complete = true;

			StringBuilder result = new StringBuilder();

			// the current results
			int char_last_bit = System.Math.Min((sources.value.element_width - 1), 7);
			uint char_offset = 0;
			int bit_idx = 0;
			bool cutted = false;
			Byte result_char_byte = 0;

			for (int j = 0; j < sources.value.sources.Count; j++)
			{
				uint start_bit;
				IrdDevice.Value.Source idx_source = sources.value.sources[j] as IrdDevice.Value.Source;

				// find the bit, must always be there
				int find_address;
				// get the register
				for (find_address = 0; find_address < sources.registers.Count; find_address++)
				{
					source_reg = sources.registers[find_address] as IrdTraceRegisterData;
					if (string.Compare(idx_source.reg, source_reg.reg_ird.id) == 0)
						break;
				}
				if (find_address == sources.registers.Count)
				{
					// can't happen, since reg must be a source register
					data_complete = false;
					return "";
				}

				// last regiter bit
				// for example BCD hasn't any end byte....
				uint end_idx = idx_source.stop_byte;
				// Caps the last byte index at what the register format can hold. QUICK_CMD and
				// EMPTY get uint.MaxValue, so reading stops only when the data index throws.
				switch (source_reg.reg_ird.format)
				{
					case IrdDevice.Register.Format.QUICK_CMD:
					case IrdDevice.Register.Format.EMPTY:
						end_idx = uint.MaxValue;
						break;

					case IrdDevice.Register.Format.SEND_RECV_BYTE:
						break;

					case IrdDevice.Register.Format.BYTE:
						end_idx = System.Math.Min(end_idx, 0);
						break;

					case IrdDevice.Register.Format.WORD:
						end_idx = System.Math.Min(end_idx, 1);
						break;

					case IrdDevice.Register.Format.DWORD:
						end_idx = System.Math.Min(end_idx, 3);
						break;
					case IrdDevice.Register.Format.SMB_BLOCK:
						// For an SMB block with no data, Count - 1 wraps to uint.MaxValue, so the
						// data access is what ends the loop.
						end_idx = System.Math.Min(end_idx, (uint)(source_reg.data.Count - 1));
						break;
				}

				// Only the first byte starts at start_bit and only the last byte ends at stop_bit.
				// Bytes in between use all bits 0 to 7.
				for (uint idx = idx_source.start_byte; idx <= end_idx; idx++)
				{
					if (idx > idx_source.start_byte)
						start_bit = 0;
					else
						start_bit = idx_source.start_bit;

					if (idx >= end_idx)
						char_offset = System.Math.Min(idx_source.stop_bit, 7);
					else
						char_offset = 7;

					try
					{
						byte reg_byte = source_reg.data[(int)idx];

						for (uint j_bit = start_bit; j_bit <= char_offset; j_bit++)
						{
							// Bits are taken LSB first from the register and placed LSB first into
							// the char.
							result_char_byte |= (byte)((reg_byte >> (byte)j_bit & 0x01) << bit_idx);
							if (bit_idx >= char_last_bit)
							{
								// check end char
								if (result_char_byte == 0)
								{
									cutted = true;
									break;
								}

								// The offset from the value description is subtracted before
								// conversion, so stored codes can be shifted from ASCII.
								result_char_byte -= (byte)sources.value.offset;
								result.Append(Convert.ToChar(result_char_byte));
								bit_idx = 0;
								result_char_byte = 0;
							}
							else
								bit_idx = bit_idx + 1;
						}
					}
					catch (ArgumentOutOfRangeException)
					{
						// some invalid data
						data_complete = false;
						return "";
					}
					if (cutted)
						break;
				}
				// now add the bits also
				involved_registers.Add(InvolvedRegister(source_reg.reg, idx_source.start_byte, idx_source.start_bit, end_idx, char_offset));
				if (cutted)
					break;
			} // next source

			return result.ToString();
		}

		private ArrayListByte InterpretRegistersAsArray(Sources  sources, out bool data_complete, ArrayList involved_registers)
		{
			IrdTraceRegisterData source_reg = null;
			data_complete = true;
			ArrayListByte result = new ArrayListByte();

			// the current results
			int char_last_bit = System.Math.Min((sources.value.element_width - 1), 7);
			uint char_offset = 0;
			int bit_idx = 0;
			bool cutted = false;
			Byte result_byte = 0;

			for (int j = 0; j < sources.value.sources.Count; j++)
			{
				uint start_bit;
				IrdDevice.Value.Source idx_source = sources.value.sources[j] as IrdDevice.Value.Source;

				// find the bit, must always be there
				int find_address;
				// get the register
				for (find_address = 0; find_address < sources.registers.Count; find_address++)
				{
					source_reg = sources.registers[find_address] as IrdTraceRegisterData;
					if (string.Compare(idx_source.reg, source_reg.reg_ird.id) == 0)
						break;
				}
				if (find_address == sources.registers.Count)
				{
					// can't happen, since reg must be a source register
					data_complete = false;
					return null;
				}

				// last regiter bit
				// for example BCD hasn't any end byte....
				uint end_idx = idx_source.stop_byte;
				// Unlike the string decoder there is no SMB_BLOCK cap, so block data is read until
				// the index runs past the end of the data.
				switch (source_reg.reg_ird.format)
				{
					case IrdDevice.Register.Format.QUICK_CMD:
					case IrdDevice.Register.Format.EMPTY:
						end_idx = uint.MaxValue;
						break;

					case IrdDevice.Register.Format.SEND_RECV_BYTE:
						break;

					case IrdDevice.Register.Format.BYTE:
						end_idx = System.Math.Min(end_idx, 0);
						break;

					case IrdDevice.Register.Format.WORD:
						end_idx = System.Math.Min(end_idx, 1);
						break;

					case IrdDevice.Register.Format.DWORD:
						end_idx = System.Math.Min(end_idx, 3);
						break;
				}

				for (uint idx = idx_source.start_byte; idx <= end_idx; idx++)
				{
					if (idx > idx_source.start_byte)
						start_bit = 0;
					else
						start_bit = idx_source.start_bit;

					if (idx >= end_idx)
						char_offset = System.Math.Min(idx_source.stop_bit, 7);
					else
						char_offset = 7;

					try
					{
						Byte reg_byte = source_reg.data[(int)idx];

						for (uint j_bit = start_bit; j_bit <= char_offset; j_bit++)
						{
							// we must not match the char offset, since we do get only one bit of the char 
							//  as it's ascii value
							result_byte |= (byte)((reg_byte >> (byte)j_bit & 0x01) << bit_idx);
							if (bit_idx >= char_last_bit)
							{
								// Each element is stored with the value offset subtracted. Unlike
								// strings, a zero element does not end the array.
								result.Add((byte)(result_byte - sources.value.offset));
								bit_idx = 0;
								result_byte = 0;
							}
							else
								bit_idx = bit_idx + 1;
						}
					}
					catch (ArgumentOutOfRangeException)
					{
						// no more data
						cutted = true;
						break;
					}
				}
				// now add the bits also
				involved_registers.Add(InvolvedRegister(source_reg.reg, idx_source.start_byte, idx_source.start_bit, end_idx, char_offset));
				if (cutted)
					break;
			} // next source

			return result;
		}

		/// <summary>
		/// The common result is just scratching off the register and it's infos.
		/// No data will be given back.
		/// </summary>
		/// <param name="sources"></param>
		/// <returns></returns>
		private IrdTraceValueData InterpretRegistersAsCommonResult(Sources sources)
		{
			IrdTraceValueData result = new IrdTraceValueData();
			IrdTraceRegisterData reg0 = sources.registers[0] as IrdTraceRegisterData;
			// Only RX and TX are mapped, so any other trace direction leaves the result's default
			// direction.
			switch (reg0.direction)
			{
				case IrdTraceRegisterData.Direction.DIRECTION_RX:
					result.direction = IrdTraceValueData.Direction.DIRECTION_RX;
					break;
				case IrdTraceRegisterData.Direction.DIRECTION_TX:
					result.direction = IrdTraceValueData.Direction.DIRECTION_TX;
					break;
			}
			result.i2c_address = reg0.i2c_address;
			result.name = sources.value.name;

			return result;
		}

		/// <summary>
		/// An empty result will be givenback, but must not keep empty!
		/// </summary>
		/// <param name="sources"></param>
		/// <returns></returns>
		private IrdTraceValueDataBase InterpretRegistersAsEmptyResult(Sources sources)
		{
			return InterpretRegistersAsCommonResult(sources);
		}

		/// <summary>
		/// Check the direction against the register direction.
		/// If it does not fit together, data will not be parsed.
		/// </summary>
		/// <param name="srcs"></param>
		/// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool CheckSourcesForDirection(Sources srcs)
		{
			IrdTraceRegisterData reg0 = srcs.registers[0] as IrdTraceRegisterData;
			// The first entry of a source is always an IrdTraceRegisterData as ParseSources builds
			// it, so this null path only guards against other contents.
			if (reg0 == null)
				return true;

			// Values that are readable and writable pass for both directions. Only the one-way
			// kinds are filtered.
			switch (srcs.value.direction)
			{
				case IrdDevice.Value.Direction.READ_ONLY:
					if (reg0.direction != IrdTraceRegisterData.Direction.DIRECTION_RX)
						return false;
					break;
				case IrdDevice.Value.Direction.WRITE_ONLY:
					if (reg0.direction != IrdTraceRegisterData.Direction.DIRECTION_TX)
						return false;
					break;
			}
			return true;
		}

		private void ParseBackend(IrdTraceValueDataContainer result)
		{
			// Errors keep their position among the values, since ParseSources passes them through
			// in order.
			ArrayList all_srcs = ParseSources(result.parsed_registers);

			for (int i = 0; i < all_srcs.Count; i++)
			{
				IrdTraceValueDataBase value = null;
				Sources srcs = all_srcs[i] as Sources;
				// Only Sources and IrdTraceRegisterError are placed in the list, so a non-Sources
				// entry is treated as an error.
				if (srcs == null)
				{
					// is an error!
					IrdTraceRegisterError srcs_error = all_srcs[i] as IrdTraceRegisterError;
                    result.parsed_values.Add(new IrdTraceValueError(srcs_error.error, srcs_error.i2c_address));
				}
				else if (CheckSourcesForDirection(srcs))
				{
					IrdDevice.TypeInt type_int;
					IrdDevice.TypeString type_string;
					IrdDevice.TypeArray type_array;
					IrdDevice.TypeAscii type_ascii;
                    IrdTraceValueDataBase uint32_result;

					// find out, what type we have
					if ((type_int = srcs.type as IrdDevice.TypeInt) != null)
					{
						uint32_result = InterpretRegistersAsUInt32Result(srcs) ;
						result.parsed_values.Add(uint32_result);
					}
					else if ((type_string = srcs.type as IrdDevice.TypeString) != null)
					{
						value = InterpretRegistersAsStringResult(srcs);
						result.parsed_values.Add(value);
					}
					else if ((type_array = srcs.type as IrdDevice.TypeArray) != null)
					{
						value = InterpretRegistersAsArrayResult(srcs);
						result.parsed_values.Add(value);
					}
					else if ((type_ascii = srcs.type as IrdDevice.TypeAscii) != null)
					{
						value = InterpretRegistersAsAsciiResult(srcs);
						result.parsed_values.Add(value);
					}
					// the common values will be handled like empty values
					else
					{
						value = InterpretRegistersAsEmptyResult(srcs);
						result.parsed_values.Add(value);
					}
				}
			} // for all_srcs count

		}

		private object InvolvedRegister(uint reg, uint start_byte, uint start_bit, uint end_byte, uint end_bit)
		{
			// Register and bit range as text, e.g. "0x01: 0.0-1.7" for bytes 0 to 1 of register 0x01.
			return "0x" + reg.ToString("X2") + ": " + start_byte.ToString() + "." + start_bit.ToString() + "-" +
				end_byte.ToString() + "." + end_bit.ToString();
		}

		/// <summary>
		/// The bits of all sources, the first source's lowest bit as bit 0, read as a number.
		/// Its text is the number less the value's offset; a signed value is first taken as two's
		/// complement of its bits, a BCD value is decoded after the offset.
		/// </summary>
		private IrdTraceValueDataBase InterpretRegistersAsUInt32Result(Sources srcs)
		{
			IrdTraceValueData result = InterpretRegistersAsCommonResult(srcs);
			IrdTraceRegisterData source_reg = null;
			uint value = 0;
			int value_size_bit = 0;
			long value_signed;

			for (int j = 0; j < srcs.value.sources.Count; j++)
			{
				uint start_bit;
				uint end_bit = 0;
				IrdDevice.Value.Source idx_source = srcs.value.sources[j] as IrdDevice.Value.Source;

				// get the register
				int find_address;
				for (find_address = 0; find_address < srcs.registers.Count; find_address++)
				{
					source_reg = srcs.registers[find_address] as IrdTraceRegisterData;
					if (string.Compare(idx_source.reg, source_reg.reg_ird.id) == 0)
						break;
				}
				if (find_address == srcs.registers.Count)
				{
					// a source register is missing in this message
					return new IrdTraceValueError(IrdTraceValueError.Error.ERROR_VALUE_INCOMPLETE, result.i2c_address);
				}

				// The last byte is capped as in InterpretRegistersAsString.
				uint end_idx = idx_source.stop_byte;
				switch (source_reg.reg_ird.format)
				{
					case IrdDevice.Register.Format.QUICK_CMD:
					case IrdDevice.Register.Format.EMPTY:
						end_idx = uint.MaxValue;
						break;

					case IrdDevice.Register.Format.BYTE:
						end_idx = System.Math.Min(end_idx, 0);
						break;

					case IrdDevice.Register.Format.WORD:
						end_idx = System.Math.Min(end_idx, 1);
						break;

					case IrdDevice.Register.Format.DWORD:
						end_idx = System.Math.Min(end_idx, 3);
						break;

					case IrdDevice.Register.Format.SMB_BLOCK:
						end_idx = System.Math.Min(end_idx, (uint)(source_reg.data.Count - 1));
						break;
				}

				for (uint idx = idx_source.start_byte; idx <= end_idx; idx++)
				{
					if (idx > idx_source.start_byte)
						start_bit = 0;
					else
						start_bit = idx_source.start_bit;

					if (idx >= end_idx)
						end_bit = System.Math.Min(idx_source.stop_bit, 7);
					else
						end_bit = 7;

					if (idx >= source_reg.data.Count)
					{
						// the register holds fewer bytes than the value needs
						return new IrdTraceValueError(IrdTraceValueError.Error.ERROR_VALUE_INCOMPLETE, result.i2c_address);
					}

					byte reg_byte = source_reg.data[(int)idx];
					for (uint j_bit = start_bit; j_bit <= end_bit; j_bit++, value_size_bit++)
					{
						if (value_size_bit < 32)
							value |= (uint)((reg_byte >> (byte)j_bit) & 0x01) << value_size_bit;
					}
				}
				result.registers.Add(InvolvedRegister(source_reg.reg, idx_source.start_byte, idx_source.start_bit, end_idx, end_bit));
			}

			value_signed = value;
			if (srcs.value.signed_value == true && value_size_bit > 0 && value_size_bit <= 32 &&
				((value >> (value_size_bit - 1)) & 0x01) == 0x01)
			{
				value_signed = (long)value - (1L << value_size_bit);
			}
			value_signed -= srcs.value.offset;
			if (srcs.value.bcd == true)
			{
				value_signed = DecodeBcd((uint)value_signed);
			}

			result.value_raw = value;
			result.value_string = value_signed.ToString(m_culture);
			result.value_complete = result.value_string;
			if (srcs.value.unit != null)
				result.unit = srcs.value.unit;
			return result;
		}

		private IrdTraceValueDataBase InterpretRegistersAsStringResult(Sources srcs)
		{
			IrdTraceValueData result = InterpretRegistersAsCommonResult(srcs);
			IrdDevice.TypeString type_string = srcs.type as IrdDevice.TypeString;
			bool data_complete;

			string value = InterpretRegistersAsString(srcs, out data_complete, result.registers);
			if (data_complete == false)
			{
				return new IrdTraceValueError(IrdTraceValueError.Error.ERROR_VALUE_INCOMPLETE, result.i2c_address);
			}

			result.value_raw = value;
			result.value_string = value;
			result.value_complete = value;
			// A string longer than its type allows is out of range.
			result.value_out_of_range = value.Length > type_string.max_length;
			return result;
		}

		private IrdTraceValueDataBase InterpretRegistersAsArrayResult(Sources srcs)
		{
			IrdTraceValueData result = InterpretRegistersAsCommonResult(srcs);
			IrdDevice.TypeArray type_array = srcs.type as IrdDevice.TypeArray;
			bool data_complete;

			ArrayListByte value = InterpretRegistersAsArray(srcs, out data_complete, result.registers);
			if (data_complete == false)
			{
				return new IrdTraceValueError(IrdTraceValueError.Error.ERROR_VALUE_INCOMPLETE, result.i2c_address);
			}

			// The elements as hex bytes, space-separated, e.g. "12 AB".
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < value.Count; i++)
			{
				if (i > 0)
					text.Append(" ");
				text.Append(value[i].ToString("X2"));
			}

			result.value_raw = value;
			result.value_string = text.ToString();
			result.value_complete = result.value_string;
			// An array with more elements than its type allows is out of range.
			result.value_out_of_range = value.Count > type_array.length;
			return result;
		}

		/// <summary>
		/// A character: the bits of the value's element width, less the offset.
		/// </summary>
		private IrdTraceValueDataBase InterpretRegistersAsAsciiResult(Sources srcs)
		{
			IrdTraceValueData result = InterpretRegistersAsCommonResult(srcs);
			bool data_complete;

			string value = InterpretRegistersAsString(srcs, out data_complete, result.registers);
			if (data_complete == false)
			{
				return new IrdTraceValueError(IrdTraceValueError.Error.ERROR_VALUE_INCOMPLETE, result.i2c_address);
			}

			result.value_raw = value;
			result.value_string = value;
			result.value_complete = value;
			return result;
		}

		/// <summary>
		/// This is fore source merges from different registers...
		/// 
		/// The content will be decoded as it's i2c.ird file describes it.
		/// </summary>
		private sealed class Sources
		{
			public IrdDevice.Value value = null;
			public IrdDevice.Type type = null;
			public IrdDevice.Type type_add = null;
			public ArrayList registers = null;

			public Sources()
			{
				this.registers = new ArrayList();
			}
		}
	}
}
