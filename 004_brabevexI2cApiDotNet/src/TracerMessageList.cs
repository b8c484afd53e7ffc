/*
 * Keeps a growing list of tracer messages in temp files and serves them by index or by timestamp
 * through a small memory cache. Each message gets an absolute index that only grows. Add converts
 * the message and AddBackend writes it to the file of its 20000-message block, while Remove, Clear
 * and the size limit drop the oldest messages from the front. get_Item splits an index into block,
 * sub-block and element, and ReadSubBlock loads missing 1000-message sub-blocks, holding ten at
 * most and evicting the least recently used. Two start-reference lists record where sequences
 * begin and are realigned after each removal.
 */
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
    /// A loaded sub-block holds the converted messages and live_cnt, the stamp that ReadSubBlock
    /// compares to find the least recently used sub-block.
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
      /// <summary>
      /// Native deque of ascending message indices; Count, the indexer and every push and pop go
      /// through it.
      /// </summary>
      private std.IntDeque* m_data;

      public StartReferencesList()
      {
        // Allocates the deque header and zeroes its fields so it starts empty; if the allocation
        // gives null, m_data stays null.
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
          // Only 0 to Count-1 can be read; any other index throws before the deque is touched.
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
      /// Binary search over the ascending entries for the position of the last entry not above
      /// value; a value below every entry gives 0, and an empty list throws. Example with 10, 20,
      /// 30 and value 25: mid 1 holds 20 &lt; 25, so first becomes 1, the gap to last is then 1, 25
      /// is below 30, and 1 is returned. With value 35, 2 is returned.
      /// </summary>
      public int GetLowerBound(int value)
      {
        if (Count == 0)
          throw new ArgumentOutOfRangeException();
        
        int first = 0;
        int last = Count - 1;
        while (true)
        {
          // Stops once first and last are neighbours; the checks after the loop choose between
          // them.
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

          // Only a one-entry list gets here, with first and last both 0.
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

    /// <summary>
    /// 20000 messages per temp file, read in sub-blocks of 1000, which gives 20 sub-block slots per
    /// block; at most 10 sub-blocks are held at once, and m_cache_number_subblocks counts the slots
    /// now filled.
    /// </summary>
    private readonly uint m_cache_block_size;
    private readonly uint m_cache_subblock_size;
    private readonly uint m_cache_max_subblocks;
    private uint m_cache_number_subblocks;

    /// <summary>
    /// The most messages kept; each append removes the oldest ones beyond it. int.MaxValue, the
    /// starting value, also serves as the no-limit value of SizeLimitInKBytes.
    /// </summary>
    private uint m_size_limit;

    private sbyte* m_temp_path;
    /// <summary>
    /// Temp file names in block order: name k belongs to block k, because exactly one name is
    /// pushed at each block start.
    /// </summary>
    private std.StringVector* m_temp_file_names;

    private _iobuf* m_cache_fd_write;
    private _iobuf* m_cache_fd_read;
    /// <summary>
    /// The block whose file m_cache_fd_read has open, so reads within the same block reuse the
    /// handle.
    /// </summary>
    private uint m_fd_read_block_number;

    /// <summary>
    /// Absolute index for the next message; it only grows. m_number_of_removed_elements is both the
    /// number dropped from the front and the absolute index of the oldest message kept.
    /// </summary>
    private uint m_add_next_element_index;
    private uint m_number_of_removed_elements;

    /// <summary>
    /// One slot per sub-block at block * 20 + sub-block, holding a SubBlock or null.
    /// </summary>
    private std.SubBlockVector* m_cache_blocks;

    private StartReferencesList m_start_references;
    private StartReferencesList m_combined_start_references;
    /// <summary>
    /// Set by stop messages and by the three break types, so that the next message opens new
    /// references.
    /// </summary>
    private bool m_stopped;

    /// <summary>
    /// Source of the LRU stamps; get_Item restarts it before it reaches uint.MaxValue.
    /// </summary>
    private uint m_live_cnt;

    /// <summary>
    /// Removes every current message; indices keep counting from where they were, so block
    /// numbering continues.
    /// </summary>
    public void Clear()
    {
      RemoveBackend(GetCountBackend());
    }

    public void Remove(int count)
    {
      RemoveBackend(count);
    }

    public TracerMessage get_Item(int index)
    {
      if (index >= GetFirstElementIndexBackend()
          && index <= GetLastElementIndexBackend())
      {
        // When the list is empty both bounds are -1, so index -1 passes the check above; this test
        // makes that case throw as well.
        if (index >= 0)
        {
          // Example: index 45123 gives block 2, offset 5123 within it, sub-block 5 and element
          // 123.
          uint block_number = (uint)index / m_cache_block_size;
          uint subblock_number;
          {
            uint tmp = (uint)index % m_cache_block_size;
            subblock_number = tmp / m_cache_subblock_size;
          }
          
          uint element_number = (uint)index
                - (m_cache_subblock_size * subblock_number)
                - (m_cache_block_size * block_number);

          // The stamp counter restarts at 0 and the cache is emptied with it; sub-blocks keeping
          // their old high stamps would otherwise never look least recently used.
          if (m_live_cnt == uint.MaxValue - 5)
          {
            m_live_cnt = 0;
            ClearMemoryCache();
          }

          TracerMessage res;
          // A miss, whether the sub-block is unloaded or was read before this message was written,
          // loads the sub-block and looks again.
          res = ReturnItem(block_number, subblock_number, element_number);
          if (res != null)
            return res;

          ReadSubBlock(block_number, subblock_number);
          return ReturnItem(block_number, subblock_number, element_number);
        }
      }

      throw new ExceptionTracerMessageListOutOfRange();
    }

    /// <summary>
    /// Binary search for the index of the last message whose timestamp is not above the one given.
    /// It returns -1 when the list is empty and the first index when every message is later.
    /// Example with timestamps 10, 20, 30, 40, 50 at indices 0 to 4 and a query of 35: mid 2 (30)
    /// moves first to 2, mid 3 (40) moves last to 3, and 40 &gt; 35 returns 2. An exact match
    /// returns that mid at once.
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
          // A timestamp of ulong.MaxValue is stepped over towards last; if last is reached, the
          // answer is decided there.
          if (mid_msg.timestamp == ulong.MaxValue)
          {
            do
            {
              mid++;
              mid_msg = get_Item(mid);
              if (mid == last)
              {
                if (mid_msg.timestamp <= timestamp)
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

        // The loop ends with first and last adjacent, or equal for a single message; last wins
        // when its timestamp is not above the query.
        if (get_Item(last).timestamp <= timestamp)
          return last;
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
        // Counts 24 per message, divided by 1024 and truncated: 1000 messages give 24000 / 1024 =
        // 23.
        return (int)((uint)this.Count * 24 / 1024);
      }
    }

    public int SizeLimitInMessages
    {
      get { return (int)m_size_limit; }
      set
      {
        // Zero and negative limits are rejected; a lower limit takes effect at the next append,
        // which removes the surplus.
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
        // int.MaxValue passes through unchanged as the no-limit value in both units.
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
          // Converts KBytes to messages, rounding up. For example, 1 gives 1024 / 24 = 42
          // remainder 16, so 43 messages; read back, 43 * 24 / 1024 = 1.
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
        // Copies the native buffer that GetTempPathA filled in the constructor.
        return new string(m_temp_path);
      }
    }

    /// <summary>
    /// Runs before the append counter moves, so Count still excludes msg and index is its absolute
    /// index. SMB_IO and the two flag-change types each become a reference in both lists and set
    /// m_stopped, so the message after them also starts fresh references. Other messages add a
    /// start reference when the list is empty, after a stop or on an explicit start type, and a
    /// combined reference only in the first two cases. The stop types only set m_stopped.
    /// </summary>
    private void StartReferencesAdd(STracerMessage* msg, int index)
    {
      switch (msg->type)
      {
        case STracerMessageType.SMB_IO:
        case STracerMessageType.I2C_CHANNEL_FLAGS_CHANGED_ON_I2C_CHANNEL:
        case STracerMessageType.I2C_CHANNEL_FLAGS_CHANGED_ON_SMB_DRIVER:
          m_stopped = true;
          // Each list is locked on itself, the same object StartReferencesRemove locks.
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
    /// Realigns a list with the front of the message list: entries at or below the oldest index are
    /// dropped and that index is put in front, so after each removal list[0] is the oldest message.
    /// Example: entries 0, 500, 1200 become 600, 1200 after 600 messages are removed. An empty
    /// message list clears the list.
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
              // Without this check list[0] would be read from an empty deque and throw.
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
      // Returns -1 for an empty list; otherwise the oldest absolute index.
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

    /// <summary>
    /// Messages are kept in temp files of m_cache_block_size messages each, and read back in
    /// sub-blocks of m_cache_subblock_size, at most m_cache_max_subblocks of them in memory.
    /// </summary>
    public TracerMessageList()
    {
      // 20000 / 1000 gives the 20 sub-block slots per block file used in every slot calculation.
      m_cache_block_size = 20000;
      m_cache_subblock_size = 1000;
      m_cache_max_subblocks = 10;
      m_cache_number_subblocks = 0;

      m_size_limit = int.MaxValue;

      // MAX_PATH + 1
      m_temp_path = (sbyte*)Module.@new(261U);
      Module.GetTempPathA(261U, m_temp_path);

      // The native vectors start with null data and zero size and capacity, that is, empty.
      m_temp_file_names = (std.StringVector*)Module.@new((uint)sizeof(std.StringVector));
      m_temp_file_names->data = 0;
      m_temp_file_names->size = 0;
      m_temp_file_names->capacity = 0;

      m_cache_fd_write = null;
      m_cache_fd_read = null;
      m_fd_read_block_number = 0;

      m_add_next_element_index = 0;
      m_number_of_removed_elements = 0;

      m_cache_blocks = (std.SubBlockVector*)Module.@new((uint)sizeof(std.SubBlockVector));
      m_cache_blocks->data = 0;
      m_cache_blocks->size = 0;
      m_cache_blocks->capacity = 0;

      m_start_references = new StartReferencesList();
      m_combined_start_references = new StartReferencesList();
      m_stopped = false;

      m_live_cnt = 0;
    }

    /// <summary>
    /// Closes and deletes the temp files; blocks already removed have no file left.
    /// </summary>
    public void Dispose()
    {
      // Locks like the appenders, so no append, removal or load runs while handles and buffers are
      // freed; each pointer is set to null after it is freed, so a second call skips that work.
      Monitor.Enter(this);
      if (m_cache_fd_write != null)
      {
        Module.fclose(m_cache_fd_write);
        m_cache_fd_write = null;
      }
      if (m_cache_fd_read != null)
      {
        Module.fclose(m_cache_fd_read);
        m_cache_fd_read = null;
      }
      if (m_temp_file_names != null)
      {
        for (uint block = m_number_of_removed_elements / m_cache_block_size;
             block < m_temp_file_names->size; block++)
        {
          Module.remove(Module.StringVectorAt(m_temp_file_names, block));
        }
        Module.StringVectorClear(m_temp_file_names);
        Module.delete(m_temp_file_names);
        m_temp_file_names = null;
      }
      if (m_cache_blocks != null)
      {
        ClearMemoryCache();
        Module.SubBlockVectorClear(m_cache_blocks);
        Module.delete(m_cache_blocks);
        m_cache_blocks = null;
      }
      if (m_temp_path != null)
      {
        Module.delete(m_temp_path);
        m_temp_path = null;
      }
      Monitor.Exit(this);
      GC.SuppressFinalize(this);
    }

    [IndexerName("IndexByTimestamp")]
    internal TracerMessage this[int index]
    {
      // Forwards to get_Item.
      get { return get_Item(index); }
    }

    /// <summary>
    /// Appends a message, as the board's tracer does; ConvertMessage gives it the native form that
    /// is stored.
    /// </summary>
    public void Add(TracerMessage msg)
    {
      // The conversion runs before the lock; only the append itself is serialized.
      STracerMessage unmanaged_msg = new STracerMessage();
      ConvertMessage.ToUnmanaged(msg, &unmanaged_msg);
      Monitor.Enter(this);
      try
      {
        AddBackend(&unmanaged_msg);
      }
      finally
      {
        Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Appends the native messages received from the board, oldest first.
    /// </summary>
    internal void Add(STracerMessage[] msgs)
    {
      Monitor.Enter(this);
      try
      {
        // Pins the array so AddBackend gets stable pointers; the whole batch is appended under one
        // lock, so no other append lands between its messages.
        fixed (STracerMessage* first = msgs)
        {
          for (int i = 0; i < msgs.Length; i++)
            AddBackend(first + i);
        }
      }
      finally
      {
        Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Writes the message to the temp file of its block, a new file at each block start, and
    /// drops the oldest messages beyond the size limit.
    /// </summary>
    private void AddBackend(STracerMessage* msg)
    {
      uint index = m_add_next_element_index;
      // A new file starts whenever the index is a multiple of 20000, for example at 0, 20000 or
      // 40000, including the first append after a finished block was fully removed.
      if (index % m_cache_block_size == 0)
      {
        if (m_cache_fd_write != null)
        {
          Module.fclose(m_cache_fd_write);
          m_cache_fd_write = null;
        }
        sbyte* file_name = (sbyte*)Module.@new(261U);
        if (Module.GetTempFileNameA(m_temp_path, "trc", 0, file_name) != 0)
        {
          Module.StringVectorPushBack(m_temp_file_names, file_name);
          m_cache_fd_write = Module.fopen(file_name, "wb");
        }
        Module.delete(file_name);
        // The exception comes before the counter moves, so the message is not counted.
        if (m_cache_fd_write == null)
          throw new ExceptionTracerMessageListIo("Cannot create a temp file in " + TempPath + ".");
      }

      // Must come before the increment, because StartReferencesAdd reads Count without this
      // message.
      StartReferencesAdd(msg, (int)index);

      if (Module.fwrite(msg, (uint)sizeof(STracerMessage), 1, m_cache_fd_write) != 1)
        throw new ExceptionTracerMessageListIo("Cannot write to a temp file in " + TempPath + ".");
      m_add_next_element_index++;

      // Usually drops one message, or more if the limit was lowered since the last append;
      // RemoveBackend enters the monitor again, which Monitor allows for the thread already
      // holding it.
      if ((uint)this.Count > m_size_limit)
        RemoveBackend(this.Count - (int)m_size_limit);
    }

    /// <summary>
    /// Drops count messages from the front, deletes the temp files of blocks left empty and puts
    /// both start-reference lists right again.
    /// </summary>
    private void RemoveBackend(int count)
    {
      // count may be 0, as Clear passes on an empty list; that still runs the reference
      // realignment.
      if (count < 0 || count > this.Count)
        throw new ExceptionTracerMessageListOutOfRange();

      Monitor.Enter(this);
      uint first_block = m_number_of_removed_elements / m_cache_block_size;
      m_number_of_removed_elements += (uint)count;
      // Visits only the blocks left wholly behind the new front. For example, going from 0 to
      // 25000 removed deletes block 0 and keeps block 1, whose first 5000 messages are gone.
      for (uint block = first_block; block < m_number_of_removed_elements / m_cache_block_size; block++)
      {
        // The write block itself is deleted only when everything up to a block boundary is
        // removed, for example 40000 added and 40000 removed; its handle is closed first, and the
        // next append opens a fresh file.
        if (m_cache_fd_write != null && block == (m_add_next_element_index - 1) / m_cache_block_size)
        {
          Module.fclose(m_cache_fd_write);
          m_cache_fd_write = null;
        }
        if (m_cache_fd_read != null && block == m_fd_read_block_number)
        {
          Module.fclose(m_cache_fd_read);
          m_cache_fd_read = null;
        }
        // Frees this block's cached sub-blocks, bounded by the vector size because slots are only
        // added on load.
        uint subblocks = m_cache_block_size / m_cache_subblock_size;
        for (uint i = block * subblocks; i < (block + 1) * subblocks && i < m_cache_blocks->size; i++)
        {
          SubBlock sb = Module.SubBlockVectorAt(m_cache_blocks, i) as SubBlock;
          if (sb != null)
          {
            sb.Dispose();
            Module.SubBlockVectorSet(m_cache_blocks, i, null);
            m_cache_number_subblocks--;
          }
        }
        Module.remove(Module.StringVectorAt(m_temp_file_names, block));
      }

      StartReferencesRemove(m_start_references);
      StartReferencesRemove(m_combined_start_references);
      Monitor.Exit(this);
    }

    private void ClearMemoryCache()
    {
      // Empties every slot but keeps the vector size, so later lookups simply miss.
      for (uint i = 0; i < m_cache_blocks->size; i++)
      {
        SubBlock sb = Module.SubBlockVectorAt(m_cache_blocks, i) as SubBlock;
        if (sb != null)
        {
          sb.Dispose();
          Module.SubBlockVectorSet(m_cache_blocks, i, null);
        }
      }
      m_cache_number_subblocks = 0;
    }

    /// <summary>
    /// Returns the message from the memory cache, or null when its sub-block is not loaded or was
    /// loaded before the message arrived. A hit marks the sub-block as used last.
    /// </summary>
    private TracerMessage ReturnItem(uint block_number, uint subblock_number, uint element_number)
    {
      uint i = block_number * (m_cache_block_size / m_cache_subblock_size) + subblock_number;
      // Slots beyond the vector were never loaded.
      if (i >= m_cache_blocks->size)
        return null;

      SubBlock sb = Module.SubBlockVectorAt(m_cache_blocks, i) as SubBlock;
      if (sb == null || element_number >= (uint)sb.msgs.Count)
        return null;

      // Stamping on each hit keeps frequently read sub-blocks out of the eviction in ReadSubBlock.
      sb.live_cnt = m_live_cnt++;
      return (TracerMessage)sb.msgs[(int)element_number];
    }

    /// <summary>
    /// Loads a sub-block from its temp file into the memory cache, first dropping the least
    /// recently used sub-block when the cache is full.
    /// </summary>
    private void ReadSubBlock(uint block_number, uint subblock_number)
    {
      Monitor.Enter(this);
      try
      {
        uint i = block_number * (m_cache_block_size / m_cache_subblock_size) + subblock_number;
        // first is the sub-block's absolute start; count takes only messages already written, for
        // example 250 for a sub-block starting at 41000 when the next index is 41250.
        uint first = block_number * m_cache_block_size + subblock_number * m_cache_subblock_size;
        uint count = Math.Min(m_cache_subblock_size, m_add_next_element_index - first);

        // The block being written may hold messages not yet flushed.
        if (m_cache_fd_write != null && block_number == (m_add_next_element_index - 1) / m_cache_block_size)
          Module.fflush(m_cache_fd_write);

        // One read handle is kept and reopened only when the block changes.
        if (m_cache_fd_read == null || m_fd_read_block_number != block_number)
        {
          if (m_cache_fd_read != null)
            Module.fclose(m_cache_fd_read);
          m_cache_fd_read = Module.fopen(Module.StringVectorAt(m_temp_file_names, block_number), "rb");
          m_fd_read_block_number = block_number;
          if (m_cache_fd_read == null)
            throw new ExceptionTracerMessageListIo("Cannot open a temp file in " + TempPath + ".");
        }

        SubBlock sb = new SubBlock();
        STracerMessage* buffer = (STracerMessage*)Module.@new(count * (uint)sizeof(STracerMessage));
        try
        {
          // Seeks from the start of the file to the sub-block's offset, because each file begins
          // at its block's first message.
          Module.fseek(m_cache_fd_read, (int)(subblock_number * m_cache_subblock_size) * sizeof(STracerMessage), 0);
          if (Module.fread(buffer, (uint)sizeof(STracerMessage), count, m_cache_fd_read) != count)
            throw new ExceptionTracerMessageListIo("Cannot read a temp file in " + TempPath + ".");
          for (uint j = 0; j < count; j++)
          {
            TracerMessage msg = new TracerMessage();
            ConvertMessage.ToManaged(buffer + j, msg);
            sb.msgs.Add(msg);
          }
        }
        finally
        {
          Module.delete(buffer);
        }

        // Grows the slot vector so that slot i exists.
        if (i >= m_cache_blocks->size)
          Module.SubBlockVectorResize(m_cache_blocks, i + 1);

        SubBlock old = Module.SubBlockVectorAt(m_cache_blocks, i) as SubBlock;
        if (old != null)
        {
          // reloaded because messages arrived after it was read
          old.Dispose();
        }
        else if (m_cache_number_subblocks >= m_cache_max_subblocks)
        {
          // Evicts the loaded slot with the smallest stamp; among equal stamps the later slot wins
          // because of <=. The new sub-block takes the freed place, so the count stays the same.
          uint lru = 0;
          uint min_live_cnt = uint.MaxValue;
          for (uint j = 0; j < m_cache_blocks->size; j++)
          {
            SubBlock c = Module.SubBlockVectorAt(m_cache_blocks, j) as SubBlock;
            if (c != null && c.live_cnt <= min_live_cnt)
            {
              min_live_cnt = c.live_cnt;
              lru = j;
            }
          }
          ((SubBlock)Module.SubBlockVectorAt(m_cache_blocks, lru)).Dispose();
          Module.SubBlockVectorSet(m_cache_blocks, lru, null);
        }
        else
        {
          m_cache_number_subblocks++;
        }

        // Stamped as just used, so it is not the next one evicted.
        sb.live_cnt = m_live_cnt++;
        Module.SubBlockVectorSet(m_cache_blocks, i, sb);
      }
      finally
      {
        Monitor.Exit(this);
      }
    }

    ~TracerMessageList()
    {
      // Runs Dispose if the caller never did; Dispose suppresses this finalizer once it has been
      // called.
      Dispose();
    }
  }
}
