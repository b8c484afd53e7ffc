using System;
using System.Collections;          // ArrayList and Hashtable

namespace brabevex.I2cApi.DotNet
{
  /// <summary>
  /// The logical content of one IRD file: the device's header, its bus, its registers, the
  /// types of its values and the values themselves.
  /// </summary>
  public sealed class IrdDevice
  {
    public enum ByteOrdering { BIG_ENDIAN, LITTLE_ENDIAN }
    public enum BusType { I2C = 0, SMB }
    public enum BusySignal { NONE, NACK }

    /// <summary>
    /// A register of the device, addressed by its sub-address (I2C) or command code (SMBus).
    /// </summary>
    public sealed class Register
    {
      public enum Format { QUICK_CMD, EMPTY, SEND_RECV_BYTE, BYTE, WORD, DWORD, SMB_BLOCK, BLOCK }

      public string id;
      public string name;
      public Format format;
      public uint   sub_addr_read;
      public bool   sub_addr_read_available;
      public uint   sub_addr_write;
      public bool   sub_addr_write_available;
      public uint   por;
      public bool   por_available;
    }

    /// <summary>
    /// The type of a value; the IRD file names it by id.
    /// </summary>
    public abstract class Type
    {
      public string id;
    }

    public sealed class TypeInt : Type
    {
    }

    public sealed class TypeAscii : Type
    {
    }

    public sealed class TypeString : Type
    {
      public uint   max_length;
      public string allowed_ascii;
    }

    public sealed class TypeArray : Type
    {
      public uint length;
    }

    /// <summary>
    /// A value of the device, made of bit fields of one or more registers.
    /// </summary>
    public sealed class Value
    {
      public enum Direction { READ_WRITE, READ_ONLY, WRITE_ONLY }

      /// <summary>
      /// A bit field of one register, from start_byte/start_bit to stop_byte/stop_bit.
      /// </summary>
      public sealed class Source
      {
        public string reg;
        public uint   start_byte;
        public uint   start_bit;
        public uint   stop_byte;
        public uint   stop_bit;
      }

      public string    name;
      public Direction direction;
      public string    type_name;
      public int       offset;
      public string    unit;
      public byte      element_width;
      public bool      bcd;
      public bool      signed_value;
      public ArrayList sources = new ArrayList();
    }

    /// <summary>
    /// Header: I2cAddress objects and I2cAddressRange objects the device answers at.
    /// </summary>
    public ArrayList    i2c_addresses = new ArrayList();
    public ArrayList    i2c_address_ranges = new ArrayList();
    public string       manufacturer;
    public string       name;
    public string       description;
    public string       device_type;

    public int          sub_addr_width;
    public ByteOrdering sub_addr_byte_ordering;
    public bool         auto_increment;
    public BusType      bus_type;
    public bool         pec_support;
    public BusySignal   busy_signal;

    /// <summary>
    /// Registers by id.
    /// </summary>
    public Hashtable registers = new Hashtable();
    /// <summary>
    /// Types by id.
    /// </summary>
    public Hashtable types = new Hashtable();
    public ArrayList values = new ArrayList();

    /// <summary>
    /// Name under which the IRD files refer to the built-in integer type.
    /// </summary>
    public const string TYPE_INT_NAME = "int";

    public IrdDevice()
    {
      // The integer type is built in: the IRD files use it without describing it.
      TypeInt type_int = new TypeInt();
      type_int.id = TYPE_INT_NAME;
      types.Add(type_int.id, type_int);
    }

    /// <summary>
    /// The values that have a source in the given register.
    /// </summary>
    public ArrayList GetValuesByRegister(string reg_id)
    {
      ArrayList result = new ArrayList();

      for(int i = 0; i < values.Count; i++)
      {
        Value val = values[i] as Value;

        for(int j = 0; j < val.sources.Count; j++)
          if(string.Compare((val.sources[j] as Value.Source).reg, reg_id) == 0)
          {
            result.Add(val);
            break;
          }
      }

      return result;
    }

    /// <summary>
    /// The register of format quick_cmd, or null if the device has none.
    /// </summary>
    public Register GetQuickCommandRegister()
    {
      return GetRegisterByFormat(Register.Format.QUICK_CMD);
    }

    /// <summary>
    /// The register of format send_receive_byte, or null if the device has none.
    /// </summary>
    public Register GetSendReceiveByteRegister()
    {
      return GetRegisterByFormat(Register.Format.SEND_RECV_BYTE);
    }

    private Register GetRegisterByFormat(Register.Format format)
    {
      foreach(Register reg in registers.Values)
        if(reg.format == format)
          return reg;

      return null;
    }
  }

  /// <summary>
  /// Checks the cross-references of an IrdDevice that the decoders rely on.
  /// </summary>
  public sealed class IrdDeviceVerifier
  {
    public void Verify(IrdDevice ird_device)
    {
      foreach(IrdDevice.Type type in ird_device.types.Values)
      {
        IrdDevice.TypeString type_string = type as IrdDevice.TypeString;

        if(type_string != null && !(ird_device.types[type_string.allowed_ascii] is IrdDevice.TypeAscii))
          throw new ExceptionIrdDeviceVerification("The string type \"" + type_string.id
            + "\" refers to the character map \"" + type_string.allowed_ascii + "\", which is not an ascii type of this device.");
      }

      for(int i = 0; i < ird_device.values.Count; i++)
      {
        IrdDevice.Value val = ird_device.values[i] as IrdDevice.Value;

        if(!ird_device.types.Contains(val.type_name))
          throw new ExceptionIrdDeviceVerification("The value \"" + val.name + "\" refers to the type \""
            + val.type_name + "\", which this device does not describe.");

        for(int j = 0; j < val.sources.Count; j++)
        {
          IrdDevice.Value.Source source = val.sources[j] as IrdDevice.Value.Source;

          if(!ird_device.registers.Contains(source.reg))
            throw new ExceptionIrdDeviceVerification("The value \"" + val.name + "\" refers to the register \""
              + source.reg + "\", which this device does not describe.");
        }
      }
    }
  }
}
