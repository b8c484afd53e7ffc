using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace brabevex.I2cApi.DotNet
{
  /// <summary>
  /// Caches parsed part messages keyed by their raw message index and looks them up by position or
  /// timestamp. Callers on other threads are expected to bracket access with MutexEnter and
  /// MutexExit.
  /// </summary>
  public sealed class ParsedTracerMessageList
  {
    private TracerMessageList m_msgs;
    private TracerDataParser m_parser;

    private Hashtable m_cache;
    private int m_cache_size = 0;
    private int m_live_cnt = 0;

    public ParsedTracerMessageList(TracerMessageList msgs, int cache_size)
    {
      m_msgs = msgs;
      m_cache_size = cache_size;
      m_parser = new TracerDataParser(msgs);

      m_cache = new Hashtable();
      m_live_cnt = 0;
    }

    /// <summary>
    /// Hands out the next recency stamp. Once the counter has reached Int32.MaxValue, the cache is
    /// emptied and counting restarts at 0, so stale high stamps never outrank new low ones.
    /// </summary>
    private void IncrementLiveCnt()
    {
      if (m_live_cnt == Int32.MaxValue)
      {
        m_live_cnt = 0;
        m_cache.Clear();
      }
      else
      {
        m_live_cnt++;
      }
    }
    /// <summary>
    /// Evicts the entries with the smallest recency stamp, one per scan, until Count is no larger
    /// than m_cache_size. Each eviction walks the whole table, so trimming is O(n) per removed
    /// entry.
    /// </summary>
    private void LimitCacheSize()
    {
      if (m_cache.Count > m_cache_size)
      {
        do
        {
          object key_to_remove = null;
          int smallest_live_cnt = Int32.MaxValue;

          IDictionaryEnumerator e = m_cache.GetEnumerator();
          e.Reset();
          if (e.MoveNext())
          {
            do
            {
              CacheElement c = (CacheElement)e.Value;
              if (smallest_live_cnt > c.m_live_cnt)
              {
                smallest_live_cnt = c.m_live_cnt;
                key_to_remove = e.Key;
              }
            } while (e.MoveNext());
          }

          m_cache.Remove(key_to_remove);
        } while (m_cache.Count > m_cache_size);
      }
    }

    private sealed class CacheElement
    {
      public ParsedTraceDataBase m_parsed_data;
      public int m_live_cnt;
      public Boolean m_incomplete;
    }

    /// <summary>
    /// The cache key is the raw message index from StartReferences, not the position, so entries
    /// stay valid when positions are the same but the list grows.
    /// </summary>
    public ParsedTraceDataBase this[int index]
    {
      get
      {
        CacheElement c;
        int msg_index = m_msgs.StartReferences[index];
        // Trimming happens before the lookup or insert, so the cache can hold one entry more than
        // m_cache_size after this call.
        LimitCacheSize();
        if (m_cache.ContainsKey(msg_index))
        {
          c = (CacheElement)m_cache[msg_index];
          c.m_live_cnt = m_live_cnt;
          IncrementLiveCnt();
          return c.m_parsed_data;
        }
        else
        {
          c = new CacheElement();
          c.m_parsed_data = m_parser.Parse(index);
          c.m_live_cnt = m_live_cnt;

          ParsedTraceData ptd = c.m_parsed_data as ParsedTraceData;
          // A ParsedTraceData that is the last message and has no stop condition is not cached,
          // because more data may still arrive for it. It is parsed again on the next access.
          if (ptd == null || index + 1 != Count || ptd.stop_cond)
          {
            m_cache.Add(msg_index, c);
          }

          IncrementLiveCnt();
          return c.m_parsed_data;
        }
      }
    }

    /// <summary>
    /// Returns index of the message that includes given timestamp.
    /// </summary>
    public int GetIndexByTimestamp(UInt64 ts, [MarshalAs(UnmanagedType.U1)] Boolean match_exactly)
    {
      if (this.Count == 0) throw new ExceptionItemNotFound();

      // binary search
      ParsedTraceDataBase msg;
      // The search keeps ts within messages a..b and stops when they are adjacent or equal. For
      // example, with Count 5 it probes pivot 2 first.
      int a = 0, b = this.Count - 1;
      int pivot = 0;
      while (b - a >= 2)
      {
        pivot = (b - a) / 2 + a;
        msg = this[pivot];
        if (ts < msg.start_timestamp)
        {
          b = pivot;
        }
        else if (ts > msg.stop_timestamp)
        {
          a = pivot;
        }
        else
        {
          return pivot;
        }
      }

      // a and b only need checking by definition of the loop above.
      msg = this[a];
      if (match_exactly == true)
      {
        // check if ts matches in a or b, just in case
        if (ts >= msg.start_timestamp && ts <= msg.stop_timestamp)
        {
          return a;
        }

        msg = this[b];
        if (ts >= msg.start_timestamp && ts <= msg.stop_timestamp)
        {
          return b;
        }
        throw new ExceptionItemNotFound();
      }
      else
      {
        // In the inexact mode, a timestamp in the gap after a returns b. A timestamp before the
        // first message returns 0, and one after the last returns Count-1.
        if (ts <= msg.stop_timestamp)
        {
          return a;
        }
        return b;
      }
    }

    /// <summary>
    /// Returns the complete message index by timestamp
    /// </summary>
    public int GetCombinedIndexByTimestamp(UInt64 ts, [MarshalAs(UnmanagedType.U1)] Boolean match_exactly)
    {
      int index;

      index = GetIndexByTimestamp(ts, match_exactly);
      index = m_msgs.StartReferences[index];
      // Maps the message's raw index to the complete message whose start is at or below it.
      return m_msgs.CombinedStartReferences.GetLowerBound(index);
    }

    /// <summary>
    /// Computes the index of for some complete message + offset, using combined_index as the base.
    /// Returns relative part-message number for new index, or Int32.MaxValue or Int32.MinValue if
    /// index and offset are outside the range of available complete messages.
    /// </summary>
    public int GetCompleteMessageIndex(int index, int offset)
    {
      int iCombinedMessageIndex;

      iCombinedMessageIndex = m_msgs.StartReferences[index];
      iCombinedMessageIndex = m_msgs.CombinedStartReferences.GetLowerBound(iCombinedMessageIndex);
      iCombinedMessageIndex += offset;
      // Out-of-range results are reported with sentinels rather than exceptions. Int32.MaxValue
      // means past the last complete message and Int32.MinValue means before the first.
      if (iCombinedMessageIndex > m_msgs.CombinedStartReferences.Count - 1)
      {
        return int.MaxValue;
      }

      if (iCombinedMessageIndex < 0)
      {
        return int.MinValue;
      }

      iCombinedMessageIndex = m_msgs.CombinedStartReferences[iCombinedMessageIndex];
      // Converts the complete message's raw start back to a part-message position.
      return m_msgs.StartReferences.GetLowerBound(iCombinedMessageIndex);
    }

    /// <summary>
    /// Returns index of the first part message of the complete message that includes the given message.
    /// </summary>
    public int GetCompleteMessageIndex(int index)
    {
      int iCombinedMessageIndex;

      iCombinedMessageIndex = m_msgs.StartReferences[index];
      iCombinedMessageIndex = m_msgs.CombinedStartReferences.GetLowerBound(iCombinedMessageIndex);

      iCombinedMessageIndex = m_msgs.CombinedStartReferences[iCombinedMessageIndex];
      return m_msgs.StartReferences.GetLowerBound(iCombinedMessageIndex);
    }

    //
    // Retrieves a complete message. The composition and content of which is defined by the 
    // combined_start_references list in the TracerMessageList as passed in on construction.
    //
    public ArrayList GetCompleteMessage(int combined_index)
    {
      int i, j, z;
      TracerMessageList.StartReferencesList sr = m_msgs.StartReferences;
      TracerMessageList.StartReferencesList csr = m_msgs.CombinedStartReferences;

      ArrayList a = new ArrayList();
      // The last part index is the one just below the next complete message's raw start. The final
      // complete message runs to the end of the list.
      z = csr[combined_index];
      int lo = sr.GetLowerBound(z);
      if (combined_index + 1 < csr.Count)
      {
        z = csr[combined_index + 1] - 1;
        j = sr.GetLowerBound(z);
      }
      else
      {
        j = sr.Count - 1;
      }

      for (i = lo; i <= j; i++)
      {
        a.Add(this[i]);
      }
      return a;
    }

    public int Count
    {
      get
      {
        return m_msgs.StartReferences.Count;
      }
    }

    public int CompleteMessageCount
    {
      get
      {
        return m_msgs.CombinedStartReferences.Count;
      }
    }

    public TracerMessageList GetTracerMessageList()
    {
      return m_msgs;
    }

    /// <summary>
    /// Both locks are taken in the same order every time, and released in reverse by MutexExit, so
    /// two callers cannot deadlock on each other.
    /// </summary>
    public void MutexEnter()
    {
      System.Threading.Monitor.Enter(this);
      System.Threading.Monitor.Enter(m_msgs);
    }

    public void MutexExit()
    {
      System.Threading.Monitor.Exit(m_msgs);
      System.Threading.Monitor.Exit(this);
    }
  }
}
