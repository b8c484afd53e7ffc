// Stand-in for the board's native C++ driver layer (brabevex.I2cApi.Cpp): the emulated board.
// See ../../README.md.
using System;

namespace brabevex.I2cApi.Cpp
{
  public sealed unsafe class CBoard
  {
    /// <summary>
    /// While true, every bus transfer is recorded as native tracer messages.
    /// </summary>
    public bool TracerEnabled
    {
      get { throw new NotImplementedException(); }
      set { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Hands over the tracer messages recorded since the last call, oldest first.
    /// </summary>
    public STracerMessage[] TracerReceive()
    {
      throw new NotImplementedException();
    }
  }

  public sealed class CSmbMaster
  {
    public CSmbMaster(CBoard board)
    {
      m_board = board;
    }

    private CBoard m_board;
  }

  public struct CAdc
  {
  }

  public struct SAdcData
  {
  }

  public struct ConvertSamplingCompletion
  {
  }

  public struct ConvertTransmissionCompletion
  {
  }
}
