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
    /// The values that have a source in the given register.
    /// </summary>
    public ArrayList GetValuesByRegister(string reg_id)
    {
      throw new NotImplementedException();
    }

    public Register GetQuickCommandRegister()
    {
      throw new NotImplementedException();
    }

    public Register GetSendReceiveByteRegister()
    {
      throw new NotImplementedException();
    }
  }

  /// <summary>
  /// Checks the cross-references of an IrdDevice that the decoders rely on.
  /// </summary>
  public sealed class IrdDeviceVerifier
  {
    public void Verify(IrdDevice ird_device)
    {
      throw new NotImplementedException();
    }
  }
}
