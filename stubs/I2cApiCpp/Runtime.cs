// Stand-in for the board's native C++ driver layer (brabevex.I2cApi.Cpp): the runtime pieces
// (unmanaged memory, deque, vectors, file buffers, tracer message structs) that the managed
// i2capi_dotnet code calls. See ../../README.md.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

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

    // std::vector<std::string>: each string is copied into its own block.
    public static void StringVectorPushBack(std.StringVector* vector, sbyte* value)
    {
      if (vector->size == vector->capacity)
        VectorGrow(&vector->data, &vector->capacity, vector->size);
      int length = 0;
      while (value[length] != 0)
        length++;
      sbyte* copy = (sbyte*)@new((uint)length + 1);
      Buffer.MemoryCopy(value, copy, length + 1, length + 1);
      ((nint*)vector->data)[vector->size++] = (nint)copy;
    }

    public static sbyte* StringVectorAt(std.StringVector* vector, uint index)
    {
      return (sbyte*)((nint*)vector->data)[index];
    }

    public static void StringVectorClear(std.StringVector* vector)
    {
      for (uint i = 0; i < vector->size; i++)
        delete((void*)((nint*)vector->data)[i]);
      delete((void*)vector->data);
      vector->data = 0;
      vector->size = 0;
      vector->capacity = 0;
    }

    // std::vector<gcroot<SubBlock^>>: each entry is a GCHandle, 0 for a null entry.
    public static void SubBlockVectorResize(std.SubBlockVector* vector, uint size)
    {
      while (vector->capacity < size)
        VectorGrow(&vector->data, &vector->capacity, vector->size);
      while (vector->size < size)
        ((nint*)vector->data)[vector->size++] = 0;
    }

    public static object SubBlockVectorAt(std.SubBlockVector* vector, uint index)
    {
      nint handle = ((nint*)vector->data)[index];
      return handle == 0 ? null : GCHandle.FromIntPtr(handle).Target;
    }

    public static void SubBlockVectorSet(std.SubBlockVector* vector, uint index, object value)
    {
      nint* entry = (nint*)vector->data + index;
      if (*entry != 0)
        GCHandle.FromIntPtr(*entry).Free();
      *entry = value == null ? 0 : GCHandle.ToIntPtr(GCHandle.Alloc(value));
    }

    public static void SubBlockVectorClear(std.SubBlockVector* vector)
    {
      for (uint i = 0; i < vector->size; i++)
        SubBlockVectorSet(vector, i, null);
      delete((void*)vector->data);
      vector->data = 0;
      vector->size = 0;
      vector->capacity = 0;
    }

    // Doubles a vector's array of pointer-sized entries, keeping the first size entries.
    private static void VectorGrow(nint* data, uint* capacity, uint size)
    {
      uint new_capacity = Math.Max(16u, *capacity * 2);
      nint* map = (nint*)@new(new_capacity * (uint)sizeof(nint));
      for (uint i = 0; i < size; i++)
        map[i] = ((nint*)*data)[i];
      delete((void*)*data);
      *data = (nint)map;
      *capacity = new_capacity;
    }

    // Win32: the directory for temporary files, with a trailing separator.
    public static uint GetTempPathA(uint buffer_length, sbyte* buffer)
    {
      return CopyString(Path.GetTempPath(), buffer_length, buffer);
    }

    // Win32: creates an empty file of a unique name in path and writes that name to buffer
    // (MAX_PATH long); unique 0 lets the function choose. Returns 0 on failure.
    public static uint GetTempFileNameA(sbyte* path, string prefix, uint unique, sbyte* buffer)
    {
      Random random = new Random();
      for (int attempt = 0; attempt < 100; attempt++)
      {
        uint number = unique != 0 ? unique : (uint)random.Next(1, 0x10000);
        // The whole prefix goes into the name, whereas Win32 GetTempFileName uses at most its
        // first three characters.
        string name = Path.Combine(new string(path), prefix + number.ToString("X4") + ".tmp");
        try
        {
          // With unique nonzero this creates or truncates the file, unlike Win32, which then only
          // forms the name and creates nothing.
          new FileStream(name, unique != 0 ? FileMode.Create : FileMode.CreateNew).Dispose();
        }
        catch (IOException)
        {
          continue;
        }
        CopyString(name, 260, buffer);
        return number;
      }
      return 0;
    }

    private static uint CopyString(string value, uint buffer_length, sbyte* buffer)
    {
      byte[] bytes = Encoding.Default.GetBytes(value);
      if (bytes.Length >= buffer_length)
        return (uint)bytes.Length + 1;
      Marshal.Copy(bytes, 0, (IntPtr)buffer, bytes.Length);
      buffer[bytes.Length] = 0;
      return (uint)bytes.Length;
    }

    // The C runtime's buffered files: mode "wb" creates, "rb" reads (unbuffered, so it sees what
    // was flushed through another handle). Returns null on failure.
    public static _iobuf* fopen(sbyte* filename, string mode)
    {
      // Only the first character of mode is looked at, so a mode such as "a" creates and truncates
      // as "w" does, unlike C's fopen, which appends; a denied access throws instead of giving
      // null.
      bool read = mode[0] == 'r';
      FileStream stream;
      try
      {
        stream = new FileStream(new string(filename), read ? FileMode.Open : FileMode.Create,
          read ? FileAccess.Read : FileAccess.Write, FileShare.ReadWrite | FileShare.Delete, read ? 1 : 4096);
      }
      catch (IOException)
      {
        return null;
      }
      _iobuf* file = (_iobuf*)@new((uint)sizeof(_iobuf));
      file->stream = GCHandle.ToIntPtr(GCHandle.Alloc(stream));
      return file;
    }

    private static FileStream Stream(_iobuf* file)
    {
      return (FileStream)GCHandle.FromIntPtr(file->stream).Target;
    }

    public static uint fwrite(void* buffer, uint size, uint count, _iobuf* file)
    {
      byte[] bytes = new byte[size * count];
      Marshal.Copy((IntPtr)buffer, bytes, 0, bytes.Length);
      try
      {
        Stream(file).Write(bytes, 0, bytes.Length);
      }
      catch (IOException)
      {
        return 0;
      }
      return count;
    }

    public static uint fread(void* buffer, uint size, uint count, _iobuf* file)
    {
      byte[] bytes = new byte[size * count];
      int total = 0, read;
      while (total < bytes.Length && (read = Stream(file).Read(bytes, total, bytes.Length - total)) > 0)
        total += read;
      Marshal.Copy(bytes, 0, (IntPtr)buffer, total);
      return (uint)total / size;
    }

    // origin: 0 SEEK_SET, 1 SEEK_CUR, 2 SEEK_END
    public static int fseek(_iobuf* file, int offset, int origin)
    {
      // This always returns 0 and a failing seek throws, whereas C's fseek returns nonzero on
      // failure.
      Stream(file).Seek(offset, (SeekOrigin)origin);
      return 0;
    }

    public static int fflush(_iobuf* file)
    {
      Stream(file).Flush();
      return 0;
    }

    // Returns EOF (-1) when the buffered data cannot be written, e.g. when a finalizer at exit
    // closed the file's handle first.
    public static int fclose(_iobuf* file)
    {
      GCHandle handle = GCHandle.FromIntPtr(file->stream);
      int result = 0;
      try
      {
        ((FileStream)handle.Target).Dispose();
      }
      catch (Exception e) when (e is IOException || e is ObjectDisposedException)
      {
        result = -1;
      }
      handle.Free();
      delete(file);
      return result;
    }

    public static int remove(sbyte* filename)
    {
      try
      {
        // File.Delete does nothing for a missing file, so this returns 0 where C's remove returns
        // nonzero; a denied access throws instead of giving -1.
        File.Delete(new string(filename));
      }
      catch (IOException)
      {
        return -1;
      }
      return 0;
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
      public nint data;
      public uint size;
      public uint capacity;
    }

    public struct SubBlockVector
    {
      public nint data;
      public uint size;
      public uint capacity;
    }
  }

  public struct _iobuf
  {
    public nint stream;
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
    // The names under which the trace list files these types into start references: events
    // stand alone, starts open a part message, stops end a complete message.
    SMB_IO = MSG_I2C_PROTOCOL_ERROR,
    I2C_CHANNEL_FLAGS_CHANGED_ON_I2C_CHANNEL = MSG_SMB_POWER_ON,
    I2C_CHANNEL_FLAGS_CHANGED_ON_SMB_DRIVER = MSG_SMB_POWER_OFF,
    OPEN_START_REINITIALIZE_START_REFERENCE = MSG_BIT_START,
    START_REINITIALIZE_START_REFERENCE = MSG_FRAME_START,
    OPEN_STOP_REINITIALIZE_START_REFERENCE = MSG_BIT_STOP,
    STOP_REINITIALIZE_START_REFERENCE = MSG_FRAME_STOP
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
