// Stand-in for the board's native C++ driver layer (brabevex.I2cApi.Cpp): the I2C bus of the
// emulated board, its slaves, the tracer recording and the line record the ADC samples.
// See ../../README.md.
using System;
using System.Collections.Generic;

namespace brabevex.I2cApi.Cpp
{
  /// <summary>
  /// The SCL and SDA levels of one complete transfer (START to STOP), in quarter bit-times:
  /// bit 0 is SCL, bit 1 is SDA, set when the line is high. Before and after it both lines idle
  /// high.
  /// </summary>
  internal sealed class CLineRecord
  {
    public List<byte> levels = new List<byte>();
    public uint bitrate;
    // quarter index of the first START (or repeated START), STOP, ACK and NACK; -1 if none
    public int first_start = -1;
    public int first_stop = -1;
    public int first_ack = -1;
    public int first_nack = -1;

    public byte Level(long quarter)
    {
      if (quarter < 0 || quarter >= levels.Count)
        return 3;
      return levels[(int)quarter];
    }
  }

  /// <summary>
  /// The bus seen byte by byte: the master's side calls Start, Write, Read / Acknowledge and Stop,
  /// and the slaves answer. Each slave is a 256-byte RAM with an 8-bit pointer, set by the first
  /// byte written after its address. The slaves also take part in SMBus PEC: they check a PEC byte
  /// written to them and send one when the master reads it, a CRC-8 over every byte since START.
  /// </summary>
  internal sealed unsafe class CBus
  {
    public const uint TIMESTAMP_TIMEBASE = 50000000;

    private sealed class Slave
    {
      public ushort address;
      public bool ten_bit_address;
      public byte[] ram = new byte[256];
      public byte pointer;
    }

    private List<Slave> m_slaves = new List<Slave>();

    private bool m_active;
    private bool m_expect_address;
    private bool m_expect_low_address;
    private byte m_ten_bit_high;
    private Slave m_selected;
    private bool m_read;
    private bool m_pointer_set;
    private byte m_crc;
    private byte m_rx;

    private CLineRecord m_record;
    private CLineRecord m_last_record;

    private List<STracerMessage> m_tracer_msgs = new List<STracerMessage>();
    private bool m_tracer_enabled;
    private ulong m_clock;

    public uint bitrate = 100000;
    public uint bitrate_hs;

    /// <summary>
    /// Puts the bus in its state after the board opens: the slaves of I2CAPI_STUB_SLAVES
    /// (comma-separated hex, default 0x50; above 0x7F a 10-bit address) with cleared RAM, the
    /// clock at 0, no transfer recorded.
    /// </summary>
    public void Reset()
    {
      string list = Environment.GetEnvironmentVariable("I2CAPI_STUB_SLAVES");
      if (string.IsNullOrEmpty(list))
        list = "0x50";
      m_slaves.Clear();
      foreach (string entry in list.Split(','))
      {
        string s = entry.Trim();
        if (s.StartsWith("0x") || s.StartsWith("0X"))
          s = s.Substring(2);
        if (s.Length == 0)
          continue;
        Slave slave = new Slave();
        slave.address = Convert.ToUInt16(s, 16);
        slave.ten_bit_address = slave.address > 0x7F;
        m_slaves.Add(slave);
      }
      m_active = false;
      m_selected = null;
      m_last_record = null;
      m_tracer_msgs.Clear();
      m_clock = 0;
    }

    public CLineRecord LastRecord
    {
      get { return m_last_record; }
    }

    public bool TracerEnabled
    {
      get { return m_tracer_enabled; }
      set
      {
        // recording starts anew each time the tracer is switched on
        if (value && !m_tracer_enabled)
          m_tracer_msgs.Clear();
        m_tracer_enabled = value;
      }
    }

    public STracerMessage[] TracerReceive()
    {
      STracerMessage[] msgs = m_tracer_msgs.ToArray();
      m_tracer_msgs.Clear();
      return msgs;
    }

    public static byte Crc8(byte crc, byte data)
    {
      crc ^= data;
      for (int i = 0; i < 8; i++)
        crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x07 : crc << 1);
      return crc;
    }

    /// <summary>
    /// START, or a repeated START inside a transfer.
    /// </summary>
    public void Start()
    {
      if (!m_active)
      {
        m_active = true;
        m_crc = 0;
        m_record = new CLineRecord();
        m_record.bitrate = bitrate;
        Mark(ref m_record.first_start, 2);
        Lines(3, 3, 1, 1);
      }
      else
      {
        Mark(ref m_record.first_start, 3);
        Lines((byte)Sda(), 2, 3, 1);
      }
      m_expect_address = true;
      Trace(STracerMessage_Type.MSG_FRAME_START, 0, STracerMessageData_Confirmation.DATA_CONFIRMATION_NONE);
    }

    /// <summary>
    /// The master sends a byte; returns true if a slave acknowledges it. pec marks the byte as
    /// the PEC byte of an SMBus write, which the addressed slave checks instead of storing.
    /// </summary>
    public bool Write(byte data, bool pec)
    {
      bool ack = false;
      if (m_expect_address)
      {
        m_expect_address = false;
        if ((data & 0xF8) == 0xF0)
        {
          // first byte of a 10-bit address: 11110xx0 before the low byte, 11110xx1 after a
          // repeated start to read from the slave addressed before it
          byte high = (byte)((data >> 1) & 0x03);
          if ((data & 0x01) == 0)
          {
            m_ten_bit_high = high;
            m_expect_low_address = true;
            m_selected = null;
            foreach (Slave slave in m_slaves)
              ack |= slave.ten_bit_address && (slave.address >> 8) == high;
          }
          else
          {
            m_read = true;
            ack = m_selected != null && m_selected.ten_bit_address && (m_selected.address >> 8) == high;
            if (!ack)
              m_selected = null;
          }
        }
        else
        {
          m_selected = Find((ushort)(data >> 1), false);
          m_read = (data & 0x01) != 0;
          m_pointer_set = false;
          ack = m_selected != null;
        }
      }
      else if (m_expect_low_address)
      {
        m_expect_low_address = false;
        m_selected = Find((ushort)((m_ten_bit_high << 8) | data), true);
        m_read = false;
        m_pointer_set = false;
        ack = m_selected != null;
      }
      else if (m_selected != null && !m_read)
      {
        if (pec)
          ack = data == m_crc;
        else
        {
          ack = true;
          if (!m_pointer_set)
          {
            m_selected.pointer = data;
            m_pointer_set = true;
          }
          else
            m_selected.ram[m_selected.pointer++] = data;
        }
      }
      m_crc = Crc8(m_crc, data);
      Byte(data, ack);
      return ack;
    }

    /// <summary>
    /// The addressed slave sends a byte (the lines stay high if none does); the master confirms it
    /// with Acknowledge. pec asks the slave for its PEC byte instead of the next RAM byte.
    /// </summary>
    public byte Read(bool pec)
    {
      byte data = 0xFF;
      if (m_selected != null && m_read)
        data = pec ? m_crc : m_selected.ram[m_selected.pointer++];
      m_crc = Crc8(m_crc, data);
      m_rx = data;
      return data;
    }

    public void Acknowledge(bool ack)
    {
      Byte(m_rx, ack);
    }

    public void Stop()
    {
      Mark(ref m_record.first_stop, 3);
      Lines((byte)Sda(), 0, 1, 3);
      Trace(STracerMessage_Type.MSG_FRAME_STOP, 0, STracerMessageData_Confirmation.DATA_CONFIRMATION_NONE);
      m_active = false;
      m_selected = null;
      m_last_record = m_record;
    }

    private Slave Find(ushort address, bool ten_bit_address)
    {
      foreach (Slave slave in m_slaves)
        if (slave.address == address && slave.ten_bit_address == ten_bit_address)
          return slave;
      return null;
    }

    // One byte and its confirmation: nine bit-times on the clock, the lines and the tracer.
    private void Byte(byte data, bool ack)
    {
      m_clock += 9 * (TIMESTAMP_TIMEBASE / bitrate);
      for (int i = 7; i >= 0; i--)
        Bit((data >> i) & 1);
      if (ack)
        Mark(ref m_record.first_ack, 2);
      else
        Mark(ref m_record.first_nack, 2);
      Bit(ack ? 0 : 1);
      Trace(STracerMessage_Type.MSG_FRAME_DATA, data, ack ? STracerMessageData_Confirmation.DATA_CONFIRMATION_ACK
                                                         : STracerMessageData_Confirmation.DATA_CONFIRMATION_NACK);
    }

    // A bit: SDA changes while SCL is low, and holds while SCL is high.
    private void Bit(int value)
    {
      byte sda = (byte)(value << 1);
      Lines((byte)Sda(), sda, (byte)(sda | 1), (byte)(sda | 1));
    }

    private int Sda()
    {
      List<byte> levels = m_record.levels;
      return levels.Count == 0 ? 2 : levels[levels.Count - 1] & 2;
    }

    private void Lines(byte q0, byte q1, byte q2, byte q3)
    {
      m_record.levels.Add(q0);
      m_record.levels.Add(q1);
      m_record.levels.Add(q2);
      m_record.levels.Add(q3);
    }

    // Notes an event at quarter q of the four about to be added, if it is the first of its kind.
    private void Mark(ref int first, int q)
    {
      if (first < 0)
        first = m_record.levels.Count + q;
    }

    private void Trace(STracerMessage_Type type, byte data, STracerMessageData_Confirmation confirmation)
    {
      if (!m_tracer_enabled)
        return;
      STracerMessage msg = new STracerMessage();
      msg.type = type;
      msg.data.data = data;
      msg.data.confirmation = confirmation;
      Module.SetTimestamp(&msg.timestamp, (uint)(m_clock >> 32), (uint)m_clock);
      m_tracer_msgs.Add(msg);
    }
  }
}
