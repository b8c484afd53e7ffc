using System;

namespace brabevex.I2cApi.DotNet
{
	// ==========================================================================
	/// <summary>
	/// List object for &amp;I2C Trace that provides IRD information for parsed trace messages..
	/// </summary>
	public sealed class IrdTraceValueList
	{
		#region MEMBER VARIABLES ==================================================
		private ParsedTracerMessageList m_msgs;
		private IrdMap m_ird_map;

		private IrdTraceValueParser m_parser;
		private Cache m_cache;
		#endregion MEMBER VARIABLES ===============================================


		#region CONSTRUCTOR =======================================================
		/// <summary>
		/// Initializes the list for a given parsed tracer message list.
		/// </summary>
		/// <param name="msgs">Parsed trace tracer message list.</param>
		/// <param name="ird_map">Pointer to IRD information manager.</param>
		/// <param name="hwinfo">Hardware information object.</param>
		/// <param name="cache_size">Size of the cache in the parser.</param>
		public IrdTraceValueList(ParsedTracerMessageList msgs, IrdMap ird_map, HardwareInfo hwinfo, int cache_size)
		{
			m_msgs = msgs;
			m_ird_map = ird_map;

			m_parser = new IrdTraceValueParser(m_msgs, m_ird_map, hwinfo);
			m_cache = new Cache();
			m_cache.Limit = cache_size;

			// Register cache clearing to IRD mapping change event
			m_ird_map.OnMappingChanged += new IrdMap.EventHandler(IrdMapChangedHandler);
		}
		#endregion CONSTRUCTOR ====================================================


		#region PROPERTIES ========================================================
		/// <summary>
		/// Gets one item of the list of &amp;I2C Trace messages with decoded IRD information.
		/// <p>The data is cached after parsing in the formatter.</p>
		/// </summary>
		/// <param name="combined_msg_index">Index of the combined tracer message to return.</param>
		/// <returns>Desired IrdTraceValueContainer combined tracer message.</returns>
		public IrdTraceValueDataContainer GetItem(Int32 combined_msg_index)
		{
			IrdTraceValueDataContainer result;

			// cache preparation: chceck if item is cached
			int start_ref = m_msgs.GetTracerMessageList().CombinedStartReferences[combined_msg_index];
			result = m_cache.GetItem(start_ref) as IrdTraceValueDataContainer;

			// chache access or creation
			if (result == null)
			{
				result = m_parser.Parse(combined_msg_index);
				// The last message may still be incomplete, so it is re-parsed on every call and
				// never cached.
				if ((combined_msg_index+1) < Count) // only for complete messages
				{
					m_cache.Add(start_ref, result);
				}
			}
			else
			{
				// A cached container may have been parsed at a different index, so its stored
				// index is refreshed to the one requested.
				result.combined_msg_index = combined_msg_index;
			}

			return(result);
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Gets number of complete decoded tracer messages in the IRD trace list.
		/// </summary>
		public Int32 Count
		{
			// Counts only complete messages, which is why the last index stays uncached.
			get { return(m_msgs.CompleteMessageCount); }
		}
		// -----------------------------------------------------------------------
		#endregion PROPERTIES =====================================================


		#region PUBLIC MEMBER FUNCTIONS ===========================================
		/// <summary>
		/// Gets index in the IRD trace list by a given timestamp.
		/// </summary>
		/// <param name="ts">Timestamp to search for (nearest neighbour).</param>
		/// <returns>Index of the searched message.</returns>
		public Int32 GetIndexByTimestamp(UInt64 ts)
		{
			return(m_msgs.GetCombinedIndexByTimestamp(ts, false));
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Gets pointer to internal list of tracer messages.
		/// </summary>
		/// <returns>List object with tracer messages.</returns>
		public ParsedTracerMessageList GetParsedTracerMessageList()
		{
			return(m_msgs);
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Increments MutexCounter in the trace buffer.
		/// </summary>
		/// <seealso cref="MutexExit()"/>
		public void MutexEnter()
		{
			m_msgs.MutexEnter();
		}
		// -----------------------------------------------------------------------
		/// <summary>
		/// Decrements MutexCounter in the trace buffer.
		/// </summary>
		/// <seealso cref="MutexEnter()"/>
		public void MutexExit()
		{
			m_msgs.MutexExit();
		}
		#endregion PUBLIC MEMBER FUNCTIONS ========================================


		#region PRIVATE MEMBER FUNCTIONS ==========================================
		private void IrdMapChangedHandler()
		{
			// Parsed register and value decoding depend on the mapping, so all cached parses are
			// dropped.
			m_cache.Clear();
		}
		#endregion PRIVATE MEMBER FUNCTIONS =======================================
	}
}
