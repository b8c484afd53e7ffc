// Stand-in for the board's native C++ driver layer (brabevex.I2cApi.Cpp): the emulated board.
// See ../../README.md.
using System;

namespace brabevex.I2cApi.Cpp
{
  public sealed class CBoard
  {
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
