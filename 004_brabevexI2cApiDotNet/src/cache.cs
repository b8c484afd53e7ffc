namespace brabevex.I2cApi.DotNet {
using System;
using System.Collections;

/// <summary>
/// Represents a simple cache mapping from an arbitrary object to another arbitrary object.
/// Both key and value can point to any kind of objects.
/// This class is used mostly internally to keep references to temporary objects by the
/// .NET wrapper objects, while passing these references to other .NET wrapper objects.
/// .NET garbage collector requires this to avoid garbage collecting the objects too early
/// (i.e. before the other .NET objects have a chance to start using their pointers).
/// </summary>
internal sealed class Cache {
	private int m_limit;
	private Hashtable m_values;
	private int m_live_cnt;

	/// <summary>
	/// Creates a cache object.
	/// The limit defaults to 100 entries.
	/// </summary>
	public Cache() {
		m_limit = 100;
		m_values = new Hashtable();
		m_live_cnt = 0;
	}

	/// <summary>
	/// Maximum number of objects in the cache.
	/// If a new item is added to a limited cache and the limit would be exceeded, the item
	/// not used for the longest time is removed from the cache to make room.
	/// The minimum limit is 2.
	/// </summary>
	public int Limit {
		get {
			return m_limit;
		}

		set {
			if (value < 2)
				throw new ArgumentOutOfRangeException();
			m_limit = value;
			LimitSize(0);
		}
	}

	/// <summary>
	/// Adds an object to this cache.
	/// </summary>
	/// <param name="key">The key as any other object.</param>
	/// <param name="value">The value.</param>
	public void Add(Object key, Object value) {
		// Each Add and GetItem advances a shared use counter. Entries with the lowest counter are
		// the least recently used.
		++m_live_cnt;
		// Just before the counter reaches int.MaxValue, everything is dropped and the counter
		// restarts, so stored values never need renumbering.
		if (m_live_cnt == int.MaxValue) {
			m_live_cnt = 0;
			m_values.Clear();
		} else {
			// Evicts down to one below the limit before inserting, so a cache at its limit stays at
			// its limit. A duplicate key still makes Hashtable.Add throw after that eviction.
			LimitSize(1);
		}

		Value v = new Value();
		v.live_cnt = m_live_cnt;
		v.value = value;
		m_values.Add(key, v);
	}

	/// <summary>
	/// Returns an object from this cache.
	/// </summary>
	/// <param name="key">The key as any other object.</param>
	/// <returns>The value.</returns>
	public Object GetItem(Object key) {
		++m_live_cnt;
		if (m_live_cnt == int.MaxValue) {
			m_live_cnt = 0;
			m_values.Clear();
		} else {
			LimitSize(0);
		}
		// A missing key returns null, the same as a stored null value.
		Value v = (Value)m_values[key];
		if (v == null)
			return null;
		// A hit refreshes the entry so it is evicted last.
		v.live_cnt = m_live_cnt;
		return v.value;
	}

	/// <summary>
	/// Clears the cache.
	/// </summary>
	public void Clear() {
		m_values.Clear();
		m_live_cnt = 0;
	}

	private void LimitSize(int room) {
		// Scans every entry linearly, removing the one with the smallest counter, until room more
		// entries fit within the limit; nothing is removed when they already fit.
		while (m_values.Count + room > m_limit) {
			Object delete_key = null;
			int min_live_cnt = int.MaxValue;

			foreach (DictionaryEntry d in m_values) {
				Value v = (Value)d.Value;
				if (v.live_cnt < min_live_cnt) {
					min_live_cnt = v.live_cnt;
					delete_key = d.Key;
				}
			}

			if (delete_key != null)
				m_values.Remove(delete_key);
		}
	}

	/// <summary>
	/// Represents an object in the cache.
	/// </summary>
	public sealed class Value {
		/// <summary>
		/// The value object.
		/// </summary>
		public Object value;

		/// <summary>
		/// The current liveness counter value.
		/// </summary>
		public int live_cnt;
	}
};
}
