// Stand-in for the board's native C++ driver layer (brabevex.I2cApi.Cpp): the emulated board.
// See ../../README.md.
using System;

namespace brabevex.I2cApi.Cpp
{
  /// <summary>
  /// Board types, numbered as the managed BoardType.
  /// </summary>
  public enum EBoardType
  {
    TRACII_100 = 0,
    TRACII_400,
    TRACII_XL,
    CONNII,
    CONNII_MM,
    DUMMY
  }

  /// <summary>
  /// What the open board reports about itself.
  /// </summary>
  public struct SHardwareInfo
  {
    public EBoardType board_type;
    public ushort serial_number;
    public uint timestamp_timebase;
    public bool tracer_frame;
    public uint adc_max_pretrigger;
    public bool license_labview;
    public bool license_ird;
  }

  /// <summary>
  /// The one emulated board, type DUMMY with serial number 1, reached the same way through any
  /// scheduler address: there is no network. Each CBoard has its own bus and slaves, set up
  /// when it opens.
  /// </summary>
  public sealed unsafe class CBoard : IDisposable
  {
    public const EBoardType BOARD_TYPE = EBoardType.DUMMY;
    public const ushort SERIAL_NUMBER = 1;
    public const ushort SCHEDULER_IP_PORT = 3000;

    /// <summary>
    /// Bitrates of the master in Hz; 0 selects the default, 100 kHz.
    /// </summary>
    public static readonly uint[] Bitrates = { 0, 100000, 400000, 1000000 };
    public static readonly uint[] BitratesHs = { 3400000 };

    private string m_scheduler_ip_address;
    private ushort m_scheduler_ip_port;
    private string m_password;
    private bool[] m_parallel_ports = new bool[3];
    private bool m_open;
    private uint m_bitrate_hs;
    private CBus m_bus = new CBus();
    private CAdc* m_adc;

    public CBoard(string network_address, ushort network_port, string password)
    {
      m_scheduler_ip_address = network_address;
      m_scheduler_ip_port = network_port;
      m_password = password;
      m_adc = CAdc.Construct();
    }

    public static ushort GetSchedulerIpPort()
    {
      return SCHEDULER_IP_PORT;
    }

    public string SchedulerIpAddress
    {
      get { return m_scheduler_ip_address; }
    }

    public ushort SchedulerIpPort
    {
      get { return m_scheduler_ip_port; }
    }

    public bool IsBoardAvailable(ushort serial_number, EBoardType board_type)
    {
      return serial_number == SERIAL_NUMBER && board_type == BOARD_TYPE;
    }

    /// <summary>
    /// Selects the parallel ports the driver looks for boards on; the emulated board is reached
    /// either way.
    /// </summary>
    public void EnableParallelPort(int port, bool enable)
    {
      m_parallel_ports[port] = enable;
    }

    /// <summary>
    /// Opens the board of that type and serial number (serial 0: any board of that type);
    /// returns false if there is none.
    /// </summary>
    public bool Open(EBoardType board_type, ushort serial_number)
    {
      if (board_type != BOARD_TYPE || (serial_number != 0 && serial_number != SERIAL_NUMBER))
        return false;
      m_bus.Reset();
      m_bus.bitrate = 100000;
      m_open = true;
      return true;
    }

    public void Close()
    {
      m_open = false;
      m_bus.TracerEnabled = false;
    }

    public bool IsOpen
    {
      get { return m_open; }
    }

    /// <summary>
    /// A closed board carries out nothing: a transfer, switching the tracer on or starting the
    /// ADC throws.
    /// </summary>
    internal void CheckOpen()
    {
      if (!m_open)
        throw new InvalidOperationException("The board is not open.");
    }

    public SHardwareInfo HardwareInfo
    {
      get
      {
        SHardwareInfo info = new SHardwareInfo();
        if (m_open)
        {
          info.board_type = BOARD_TYPE;
          info.serial_number = SERIAL_NUMBER;
          info.timestamp_timebase = CBus.TIMESTAMP_TIMEBASE;
          info.tracer_frame = false;
          info.adc_max_pretrigger = CAdc.SAMPLES - 1;
          info.license_labview = false;
          info.license_ird = false;
        }
        return info;
      }
    }

    /// <summary>
    /// Sets the bitrate of the master; false if the board does not have it.
    /// </summary>
    public bool SetBitrate(uint bitrate)
    {
      if (Array.IndexOf(Bitrates, bitrate) < 0)
        return false;
      m_bus.bitrate = bitrate == 0 ? 100000 : bitrate;
      return true;
    }

    public bool SetBitrateHs(uint bitrate)
    {
      if (Array.IndexOf(BitratesHs, bitrate) < 0)
        return false;
      m_bus.bitrate_hs = bitrate;
      return true;
    }

    internal CBus Bus
    {
      get { return m_bus; }
    }

    /// <summary>
    /// One I2C message: START, a write part if tx is not null, a read part of rx_count bytes if
    /// rx_count is not negative (after a repeated start when both are there), STOP. A byte
    /// not acknowledged, the address included, ends the message. tx_acked counts the data bytes
    /// acknowledged; rx holds the bytes read.
    /// </summary>
    public void MasterTransfer(ushort address, bool ten_bit_address, byte[] tx, int rx_count,
                               out uint tx_acked, out byte[] rx)
    {
      CheckOpen();
      tx_acked = 0;
      rx = new byte[0];
      byte ten_bit_header = (byte)(0xF0 | ((address >> 7) & 0x06));
      bool ack = true;
      m_bus.Start();
      if (tx != null)
      {
        if (ten_bit_address)
          ack = m_bus.Write(ten_bit_header, false) && m_bus.Write((byte)address, false);
        else
          ack = m_bus.Write((byte)(address << 1), false);
        for (int i = 0; ack && i < tx.Length; i++)
        {
          ack = m_bus.Write(tx[i], false);
          if (ack)
            tx_acked++;
        }
      }
      if (ack && rx_count >= 0)
      {
        if (tx != null)
          m_bus.Start();
        if (ten_bit_address)
        {
          // a 10-bit read addresses the slave for writing first, unless the write part did
          if (tx == null)
          {
            ack = m_bus.Write(ten_bit_header, false) && m_bus.Write((byte)address, false);
            if (ack)
              m_bus.Start();
          }
          if (ack)
            ack = m_bus.Write((byte)(ten_bit_header | 0x01), false);
        }
        else
          ack = m_bus.Write((byte)((address << 1) | 0x01), false);
        if (ack)
        {
          rx = new byte[rx_count];
          for (int i = 0; i < rx_count; i++)
          {
            rx[i] = m_bus.Read(false);
            m_bus.Acknowledge(i + 1 < rx_count);
          }
        }
      }
      m_bus.Stop();
    }

    /// <summary>
    /// While true, every bus transfer is recorded as native tracer messages.
    /// </summary>
    public bool TracerEnabled
    {
      get { return m_bus.TracerEnabled; }
      set
      {
        if (value)
          CheckOpen();
        m_bus.TracerEnabled = value;
      }
    }

    /// <summary>
    /// Hands over the tracer messages recorded since the last call, oldest first.
    /// </summary>
    public STracerMessage[] TracerReceive()
    {
      return m_bus.TracerReceive();
    }

    /// <summary>
    /// The board's A/D converter, with its settings, its host buffer and its completion
    /// callbacks; the board owns it and frees it on Dispose.
    /// </summary>
    public CAdc* Adc
    {
      get { return m_adc; }
    }

    /// <summary>
    /// Samples the lines of the most recent transfer into the converter's memory, then reports
    /// sampling completed.
    /// </summary>
    public void AdcStart()
    {
      CheckOpen();
      m_adc->Sample(m_bus.LastRecord);
    }

    /// <summary>
    /// Moves the samples into the host buffer (CAdc.data), then reports transmission completed.
    /// </summary>
    public void AdcTransferData()
    {
      m_adc->Transfer();
    }

    public void Dispose()
    {
      Close();
      if (m_adc != null)
        CAdc.Destruct(m_adc);
      m_adc = null;
    }
  }
}
