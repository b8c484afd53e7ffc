using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using brabevex.I2cApi.Cpp;
using STracerMessageType = brabevex.I2cApi.Cpp.STracerMessage_Type;

namespace brabevex.I2cApi.DotNet
{
  unsafe public sealed partial class TracerMessageList : IDisposable
  {

    /// <summary>
    /// In-memory slice of cached messages; live_cnt is set from the list's access counter.
    /// </summary>
    public sealed class SubBlock : IDisposable
    {
      public UInt32 live_cnt;
      public ArrayList msgs;

      public SubBlock()
      {
        msgs = new ArrayList();
      }

      public void Dispose()
      {
        msgs.Clear();
      }
    };

    public sealed partial class StartReferencesList
    {
      private std.IntDeque* m_data;

      public StartReferencesList()
      {
        // Allocates the deque header raw and zeroes its fields by hand, so no constructor runs; if
        // allocation fails m_data stays null and later calls dereference it.
        std.IntDeque* tmp = (std.IntDeque*)Module.@new(20U);
        if (tmp != null)
        {
          tmp->map = 0;
          tmp->map_size = 0;
          tmp->offset = 0;
          tmp->size = 0;
          m_data = tmp;
        }
        else
          m_data = null;
      }

      public void Clear()
      {
        Module.IntDequeClear(m_data);
      }

      public int this[int index]
      {
        get
        {
          if (index >= 0 && index <= Count - 1)
            return *Module.IntDequeAt(m_data, (uint)index);
          else
            throw new ArgumentOutOfRangeException();
        }
      }

      public int Count
      {
        get { return (int)m_data->size; }
      }

      public void Add(int value)
      {
        Module.IntDequePushBack(m_data, value);
      }

      public void RemoveFront()
      {
        Module.IntDequePopFront(m_data);
      }

      public void InsertFront(int value)
      {
        Module.IntDequePushFront(m_data, value);
      }

      /// <summary>
      /// Returns the index of the largest entry that is at most value, assuming sorted entries;
      /// below the first entry it returns 0. Example: for {0,10,20} and 15 it returns 1.
      /// </summary>
      public int GetLowerBound(int value)
      {
        if (Count == 0)
          throw new ArgumentOutOfRangeException();
        
        int first = 0;
        int last = Count - 1;
        while (true)
        {
          // The search narrows to two adjacent candidates, which are settled after the loop.
          if (last - first == 1)
            break;
          {
            int mid = (last - first) / 2 + first;
            int mid_value = this[mid];
            if (mid_value < value)
            {
              first = mid;
            }
            else if (mid_value > value)
            {
              last = mid;
            }
            else
            {
              return mid;
            }
          }

          // Only reached with a single entry, where first and last are both 0.
          if (first >= last)
            return Math.Min(first, Count - 1);
        }

        if (value == this[first])
          return first;
        else
        {
          if (value < this[last])
            return first;
          else
            return last;
        }
      }
    }

    private readonly uint m_cache_block_size;
    private readonly uint m_cache_subblock_size;
    private readonly uint m_cache_max_subblocks;
    private uint m_cache_number_subblocks;

    private uint m_size_limit;

    private sbyte* m_temp_path;
    private std.StringVector* m_temp_file_names;

    private _iobuf* m_cache_fd_write;
    private _iobuf* m_cache_fd_read;
    private uint m_fd_read_block_number;

    private uint m_add_next_element_index;
    private uint m_number_of_removed_elements;

    private std.SubBlockVector* m_cache_blocks;

    private StartReferencesList m_start_references;
    private StartReferencesList m_combined_start_references;
    private bool m_stopped;

    private uint m_live_cnt;

    public void Clear()
    {
      RemoveBackend(GetCountBackend());
    }

    public void Remove(int count)
    {
      RemoveBackend(count);
    }

    /// <summary>
    /// Index is absolute: it keeps counting after removals, so valid values run from
    /// FirstElementIndex to LastElementIndex.
    /// </summary>
    public TracerMessage get_Item(int index)
    {
      if (index >= GetFirstElementIndexBackend()
          && index <= GetLastElementIndexBackend())
      {
        if (index >= 0)
        {
          // Splits the index into block, subblock and element. Example: block 1000, subblock 100,
          // index 2345 gives block 2, subblock 3, element 45.
          uint block_number = (uint)index / m_cache_block_size;
          uint subblock_number;
          {
            uint tmp = (uint)index % m_cache_block_size;
            subblock_number = tmp / m_cache_subblock_size;
          }
          
          uint element_number = (uint)index
                - (m_cache_subblock_size * subblock_number)
                - (m_cache_block_size * block_number);

          // Before the access counter wraps, it restarts at 0 and the memory cache is dropped, so
          // stale counts cannot look recent.
          if (m_live_cnt == uint.MaxValue - 5)
          {
            m_live_cnt = 0;
            ClearMemoryCache();
          }

          TracerMessage res;
          res = ReturnItem(block_number, subblock_number, element_number);
          if (res != null)
            return res;

          // On a cache miss the subblock is loaded from disk and the lookup tried again.
          ReadSubBlock(block_number, subblock_number);
          return ReturnItem(block_number, subblock_number, element_number);
        }
      }

      throw new ExceptionTracerMessageListOutOfRange();
    }

    /// <summary>
    /// Binary search for the last message whose timestamp is at most the one given; returns -1 when
    /// empty.
    /// </summary>
    [IndexerName("IndexByTimestamp")]
    public int this[ulong timestamp]
    {
      get
      {
        if (Count == 0)
          return -1;

        int first = GetFirstElementIndexBackend();
        int last = GetLastElementIndexBackend();
        while (last - first > 1)
        {
          int mid = (last - first) / 2 + first;
          TracerMessage mid_msg = get_Item(mid);
          // Messages with timestamp ulong.MaxValue carry no time, so the search steps forward to
          // the next stamped message.
          if (mid_msg.timestamp == ulong.MaxValue)
          {
            do
            {
              mid++;
              mid_msg = get_Item(mid);
              if (mid == last)
              {
                if (mid_msg.timestamp == timestamp)
                  return last;
                else
                  return first;
              }
            } while (mid_msg.timestamp == ulong.MaxValue);
          }
          if (mid_msg.timestamp < timestamp)
          {
            first = mid;
          }
          else if (mid_msg.timestamp > timestamp)
          {
            last = mid;
          }
          else
          {
            return mid;
          }
        }

        return first;
      }
    }

    public StartReferencesList StartReferences
    {
      get { return m_start_references; }
    }

    public StartReferencesList CombinedStartReferences
    {
      get { return m_combined_start_references; }
    }

    public int FirstElementIndex
    {
      get
      {
        return GetFirstElementIndexBackend();
      }
    }

    public int LastElementIndex
    {
      get
      {
        return GetLastElementIndexBackend();
      }
    }

    public int Count
    {
      get
      {
        return GetCountBackend();
      }
    }

    public int UsedSpace
    {
      get
      {
        // Counts 24 bytes per message, rounded down to whole KB.
        return (int)((uint)this.Count * 24 / 1024);
      }
    }

    public int SizeLimitInMessages
    {
      get { return (int)m_size_limit; }
      set
      {
        if (value >= 1)
          m_size_limit = (uint)value;
        else
          throw new ExceptionTracerMessageListOutOfRange();
      }
    }

    public int SizeLimitInKBytes
    {
      get
      {
        if (SizeLimitInMessages == int.MaxValue)
          return int.MaxValue;
        else
          return (int)((uint)SizeLimitInMessages * 24 / 1024);
      }
      set
      {
        if (value == int.MaxValue)
        {
          SizeLimitInMessages = int.MaxValue;
        }
        else
        {
          // Rounds up to whole messages. Example: 1 KB is 1024 bytes, and 1024/24 is 42 remainder
          // 16, giving 43. Values above about 2,097,151 overflow the multiplication.
          int tmp = value * 1024;
          if ((uint)tmp % 24 == 0)
            SizeLimitInMessages = (int)((uint)tmp / 24);
          else
            SizeLimitInMessages = (int)((uint)tmp / 24) + 1;
        }
      }
    }

    public string TempPath
    {
      get
      {
        return new string(m_temp_path);
      }
    }

    /// <summary>
    /// The combined list gets an entry only at the start of a run, that is on the first message or
    /// just after a stop; m_start_references also gets an entry at every reinitialize start.
    /// </summary>
    private void StartReferencesAdd(STracerMessage* msg, int index)
    {
      switch (msg->type)
      {
        // These message types end the current run, so the next ordinary message opens a new one.
        case STracerMessageType.SMB_IO:
        case STracerMessageType.I2C_CHANNEL_FLAGS_CHANGED_ON_I2C_CHANNEL:
        case STracerMessageType.I2C_CHANNEL_FLAGS_CHANGED_ON_SMB_DRIVER:
          m_stopped = true;
          Monitor.Enter(m_combined_start_references);
          m_combined_start_references.Add(index);
          Monitor.Exit(m_combined_start_references);
          Monitor.Enter(m_start_references);
          m_start_references.Add(index);
          Monitor.Exit(m_start_references);
          break;
        default:
          if (this.Count == 0
              || msg->type == STracerMessageType.OPEN_START_REINITIALIZE_START_REFERENCE
              || msg->type == STracerMessageType.START_REINITIALIZE_START_REFERENCE
              || m_stopped == true)
          {
            if (m_stopped == true || this.Count == 0)
            {
              Monitor.Enter(m_combined_start_references);
              m_combined_start_references.Add(index);
              Monitor.Exit(m_combined_start_references);
            }
            m_stopped = false;
            Monitor.Enter(m_start_references);
            m_start_references.Add(index);
            Monitor.Exit(m_start_references);
          }
          else if (msg->type == STracerMessageType.OPEN_STOP_REINITIALIZE_START_REFERENCE
                   || msg->type == STracerMessageType.STOP_REINITIALIZE_START_REFERENCE)
          {
            m_stopped = true;
          }
          break;
      }
    }

    /// <summary>
    /// Drops entries that fall at or before the first kept element, then puts that element at the
    /// front, so the first entry always names a message still present.
    /// </summary>
    private void StartReferencesRemove(StartReferencesList list)
    {
      Monitor.Enter(list);
      {
        if (this.Count == 0)
        {
          list.Clear();
        }
        else
        {
          if (list.Count > 0)
          {
            while (list[0] <= FirstElementIndex)
            {
              list.RemoveFront();
              if (list.Count <= 0)
                break;
            }
          }
          list.InsertFront(FirstElementIndex);
        }
      }
      Monitor.Exit(list);
    }

    private int GetFirstElementIndexBackend()
    {
      // The list is empty when both counters are equal; both indices then report -1.
      if (m_add_next_element_index == m_number_of_removed_elements)
        return -1;
      else
        return (int)m_number_of_removed_elements;
    }

    private int GetLastElementIndexBackend()
    {
      if (m_add_next_element_index == m_number_of_removed_elements)
        return -1;
      else
        return (int)m_add_next_element_index - 1;
    }

    private int GetCountBackend()
    {
      return (int)m_add_next_element_index - (int)m_number_of_removed_elements;
    }

    public TracerMessageList()
    {
      throw new NotImplementedException();
    }

    public void Dispose()
    {
      throw new NotImplementedException();
    }

    [IndexerName("IndexByTimestamp")]
    internal TracerMessage this[int index]
    {
      get { return get_Item(index); }
    }

    private void RemoveBackend(int count)
    {
      throw new NotImplementedException();
    }

    private void ClearMemoryCache()
    {
      throw new NotImplementedException();
    }

    private TracerMessage ReturnItem(uint block_number, uint subblock_number, uint element_number)
    {
      throw new NotImplementedException();
    }

    private void ReadSubBlock(uint block_number, uint subblock_number)
    {
      throw new NotImplementedException();
    }

    ~TracerMessageList()
    {
      Dispose();
    }
  }
}
