// Stand-in for the board's native C++ driver layer (brabevex.I2cApi.Cpp): the A/D converter of
// the emulated board, which samples the SCL and SDA lines of the most recent bus transfer.
// See ../../README.md.
using System;
using System.Runtime.InteropServices;

namespace brabevex.I2cApi.Cpp
{
  /// <summary>
  /// The A/D converter: its settings and status, its sample memory, the host buffer the samples
  /// are transferred to, and the callbacks that report completion.
  /// </summary>
  public unsafe struct CAdc
  {
    public const int SAMPLES = 4096;
    public const int DEFAULT_SAMPLING_RATE = 10000000;

    public int sampling_rate;
    public int pretrigger;
    public bool use_start_as_trigger;
    public bool use_stop_as_trigger;
    public bool use_ack_as_trigger;
    public bool use_nack_as_trigger;
    public bool use_error_as_trigger;
    public bool use_testpin1_as_trigger;
    public bool use_testpin2_as_trigger;
    public bool sampling_completed;
    public bool transmission_completed;
    public SAdcData* data;
    public ConvertSamplingCompletion* sampling_completion;
    public ConvertTransmissionCompletion* transmission_completion;

    private fixed byte m_scl[SAMPLES];
    private fixed byte m_sda[SAMPLES];

    internal static CAdc* Construct()
    {
      CAdc* adc = (CAdc*)Module.@new((uint)sizeof(CAdc));
      *adc = default(CAdc);
      adc->sampling_rate = DEFAULT_SAMPLING_RATE;
      adc->data = (SAdcData*)Module.@new((uint)sizeof(SAdcData));
      *adc->data = default(SAdcData);
      adc->sampling_completion = (ConvertSamplingCompletion*)Module.@new((uint)sizeof(ConvertSamplingCompletion));
      *adc->sampling_completion = default(ConvertSamplingCompletion);
      adc->transmission_completion = (ConvertTransmissionCompletion*)Module.@new((uint)sizeof(ConvertTransmissionCompletion));
      *adc->transmission_completion = default(ConvertTransmissionCompletion);
      return adc;
    }

    internal static void Destruct(CAdc* adc)
    {
      adc->sampling_completion->SetHandler(null);
      adc->transmission_completion->SetHandler(null);
      Module.delete(adc->sampling_completion);
      Module.delete(adc->transmission_completion);
      Module.delete(adc->data);
      Module.delete(adc);
    }

    /// <summary>
    /// Fills the sample memory from the lines of the record (both idle high if there is none):
    /// sample number pretrigger lies on the trigger, the first of the selected START, STOP, ACK
    /// and NACK events in the record; without one (no flag set, or an error or test pin flag,
    /// which the record never shows) the start of the record is the trigger.
    /// </summary>
    internal void Sample(CLineRecord record)
    {
      long rate = sampling_rate > 0 ? sampling_rate : DEFAULT_SAMPLING_RATE;
      int pre = Math.Min(Math.Max(pretrigger, 0), SAMPLES - 1);
      long trigger = -1;
      long quarters_per_second = 0;
      if (record != null)
      {
        if (use_start_as_trigger)
          trigger = First(trigger, record.first_start);
        if (use_stop_as_trigger)
          trigger = First(trigger, record.first_stop);
        if (use_ack_as_trigger)
          trigger = First(trigger, record.first_ack);
        if (use_nack_as_trigger)
          trigger = First(trigger, record.first_nack);
        quarters_per_second = 4L * record.bitrate;
      }
      if (trigger < 0)
        trigger = 0;
      for (int i = 0; i < SAMPLES; i++)
      {
        byte level = 3;
        if (record != null)
        {
          // the quarter bit-time the sample falls in, rounded down
          long t = trigger * rate + (i - pre) * quarters_per_second;
          level = record.Level(t >= 0 ? t / rate : -((-t + rate - 1) / rate));
        }
        m_scl[i] = (byte)((level & 1) != 0 ? 0xFF : 0x00);
        m_sda[i] = (byte)((level & 2) != 0 ? 0xFF : 0x00);
      }
      sampling_completed = true;
      transmission_completed = false;
      sampling_completion->Call();
    }

    internal void Transfer()
    {
      data->count = SAMPLES;
      for (int i = 0; i < SAMPLES; i++)
      {
        data->scl[i] = m_scl[i];
        data->sda[i] = m_sda[i];
      }
      transmission_completed = true;
      transmission_completion->Call();
    }

    private static long First(long trigger, int quarter)
    {
      if (quarter < 0)
        return trigger;
      return trigger < 0 || quarter < trigger ? quarter : trigger;
    }
  }

  /// <summary>
  /// The samples as handed to the host: one byte a sample, 0x00 low and 0xFF high.
  /// </summary>
  public unsafe struct SAdcData
  {
    public uint count;
    public fixed byte scl[CAdc.SAMPLES];
    public fixed byte sda[CAdc.SAMPLES];
  }

  /// <summary>
  /// Calls the managed handler set for it when the converter has finished sampling.
  /// </summary>
  public struct ConvertSamplingCompletion
  {
    private IntPtr m_handler;

    public void SetHandler(Action handler)
    {
      if (m_handler != IntPtr.Zero)
        GCHandle.FromIntPtr(m_handler).Free();
      m_handler = handler == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(handler));
    }

    internal void Call()
    {
      if (m_handler != IntPtr.Zero)
        ((Action)GCHandle.FromIntPtr(m_handler).Target)();
    }
  }

  /// <summary>
  /// Calls the managed handler set for it when the samples have been transferred to the host.
  /// </summary>
  public struct ConvertTransmissionCompletion
  {
    private IntPtr m_handler;

    public void SetHandler(Action handler)
    {
      if (m_handler != IntPtr.Zero)
        GCHandle.FromIntPtr(m_handler).Free();
      m_handler = handler == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(handler));
    }

    internal void Call()
    {
      if (m_handler != IntPtr.Zero)
        ((Action)GCHandle.FromIntPtr(m_handler).Target)();
    }
  }
}
