// Stand-in for the board's native C++ driver layer (brabevex.I2cApi.Cpp): the runtime pieces
// (unmanaged memory, deque, vectors, file buffers, tracer message structs) that the managed
// i2capi_dotnet code calls. See ../../README.md.
using System;
using System.Runtime.InteropServices;

namespace brabevex.I2cApi.Cpp
{
  public static unsafe partial class Module
  {
    public static void* @new(uint size)
    {
      return (void*)Marshal.AllocHGlobal((int)Math.Max(size, 1u));
    }

    public static void delete(void* p)
    {
      if (p != null)
        Marshal.FreeHGlobal((IntPtr)p);
    }

    public static void IntDequeClear(std.IntDeque* deque)
    {
      deque->offset = 0;
      deque->size = 0;
    }

    public static int* IntDequeAt(std.IntDeque* deque, uint index)
    {
      return (int*)deque->map + (deque->offset + index) % deque->map_size;
    }

    public static void IntDequePushBack(std.IntDeque* deque, int value)
    {
      IntDequeReserve(deque);
      deque->size++;
      *IntDequeAt(deque, deque->size - 1) = value;
    }

    public static void IntDequePushFront(std.IntDeque* deque, int value)
    {
      IntDequeReserve(deque);
      deque->offset = (deque->offset + deque->map_size - 1) % deque->map_size;
      deque->size++;
      *IntDequeAt(deque, 0) = value;
    }

    public static void IntDequePopFront(std.IntDeque* deque)
    {
      deque->offset = (deque->offset + 1) % deque->map_size;
      deque->size--;
    }

    // Makes room for one more entry, doubling the ring and unrolling it to start at 0.
    private static void IntDequeReserve(std.IntDeque* deque)
    {
      if (deque->size < deque->map_size)
        return;
      uint new_size = Math.Max(16u, deque->map_size * 2);
      int* map = (int*)@new(new_size * sizeof(int));
      for (uint i = 0; i < deque->size; i++)
        map[i] = *IntDequeAt(deque, i);
      delete((void*)deque->map);
      deque->map = (nint)map;
      deque->map_size = new_size;
      deque->offset = 0;
    }

    public static ulong GetTimestamp(STracerTimestamp* ts)
    {
      return ((ulong)ts->high << 32) | ts->low;
    }

    public static void SetTimestamp(STracerTimestamp* ts, uint high, uint low)
    {
      ts->high = high;
      ts->low = low;
    }
  }

  public static class std
  {
    public struct IntDeque
    {
      public nint map;
      public uint map_size;
      public uint offset;
      public uint size;
    }

    public struct StringVector
    {
    }

    public struct SubBlockVector
    {
    }
  }

  public struct _iobuf
  {
  }

  public enum STracerMessage_Type
  {
    MSG_FRAME_START = 0,
    MSG_FRAME_STOP,
    MSG_FRAME_DATA,
    MSG_BIT_START,
    MSG_BIT_STOP,
    MSG_BIT_DATA,
    MSG_I2C_PROTOCOL_ERROR,
    MSG_SMB_POWER_ON,
    MSG_SMB_POWER_OFF,
    // control messages of the driver, which carry no bus data
    SMB_IO,
    I2C_CHANNEL_FLAGS_CHANGED_ON_I2C_CHANNEL,
    I2C_CHANNEL_FLAGS_CHANGED_ON_SMB_DRIVER,
    OPEN_START_REINITIALIZE_START_REFERENCE,
    START_REINITIALIZE_START_REFERENCE,
    OPEN_STOP_REINITIALIZE_START_REFERENCE,
    STOP_REINITIALIZE_START_REFERENCE
  }

  public enum STracerMessageData_Confirmation
  {
    DATA_CONFIRMATION_NONE = 0,
    DATA_CONFIRMATION_ACK = 1,
    DATA_CONFIRMATION_NACK = 2
  }

  public struct STracerMessageData
  {
    public byte data;
    public STracerMessageData_Confirmation confirmation;
  }

  public struct STracerTimestamp
  {
    public uint high;
    public uint low;
  }

  public struct STracerMessage
  {
    public STracerMessage_Type type;
    public STracerMessageData data;
    public STracerTimestamp timestamp;
  }
}
