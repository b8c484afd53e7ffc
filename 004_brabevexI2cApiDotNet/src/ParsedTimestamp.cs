namespace brabevex.I2cApi.DotNet {
using System;

/// <summary>
/// Represents a class to parse the timestamp value from FISH into definite days,
/// hours, minutes, seconds, milli-seconds, micro-seconds or nano-seconds.
/// </summary>
public sealed class ParsedTimestamp : ICloneable {
	/// <summary>
	/// Represents the timebase of FISH unit.
	/// </summary>
	public enum time_resolution {
		NANOSECONDS = 6,
		MICROSECONDS = 5,
		MILLISECONDS = 4,
		SECONDS = 3,
		MINUTES = 2,
		HOURS = 1,
		DAYS = 0
	}

	private uint m_days;
	private uint m_hours;
	private uint m_minutes;
	private uint m_seconds;
	private uint m_milliseconds;
	private uint m_microseconds;
	private uint m_nanoseconds;

	public ParsedTimestamp(ulong timestamp, uint timebase) {
		SetTimestamp(timestamp, timebase);
	}

	/// <summary>
	/// Set the timebase value to the <see cref="ParsedTimestamp"/> instance.
	/// </summary>
	public void SetTimestamp(ulong timestamp, uint timebase) {
		ulong nanosecond;
		ulong microsecond;
		ulong milisecond;
		// The timebase is taken as timestamp ticks per second, so every unit is built from it. For
		// example, a timebase of 1000 gives 60000 ticks per minute.
		ulong second = (ulong)timebase;
		ulong minute = second*60;
		ulong hour = minute*60;
		ulong day = hour*24;
		milisecond = second*1000;
		// microsecond equals the timebase and nanosecond equals timebase/1000, in units scaled by
		// the 1000000 factor applied to the leftover below. A timebase under 1000 makes nanosecond
		// 0, so nanoseconds stay 0.
		microsecond = milisecond/1000;
		nanosecond = microsecond/1000;

		// A timebase of 0 makes day 0, and this division throws DivideByZeroException.
		m_days = (uint)(timestamp/day);
		timestamp = timestamp % day;

		m_hours = (uint)(timestamp/hour);
		timestamp = timestamp % hour;

		m_minutes = (uint)(timestamp/minute);
		timestamp = timestamp % minute;

		m_seconds = (uint)(timestamp/second);
		// Leftover ticks are scaled by a million so the sub-second divisions stay integral. With
		// timebase 1000 and 1500 ticks, seconds is 1, the scaled leftover is 500000000, and
		// milliseconds works out to 500.
		timestamp = (timestamp % second)*1000000;

		m_milliseconds = m_microseconds = m_nanoseconds = 0;
		if (milisecond != 0) {
			m_milliseconds = (uint)(timestamp/milisecond);
			timestamp = timestamp % milisecond;
			if (microsecond != 0) {
				m_microseconds =(uint) (timestamp/microsecond);
				if (nanosecond != 0)
					m_nanoseconds = (uint)(timestamp % microsecond/nanosecond);
			}
		}
	}

	/// <summary>
	/// Clone a <see cref="ParsedTimestamp"/> instance.
	/// </summary>
	public object Clone() {
		// The placeholder arguments only avoid a zero timebase; every field is overwritten below.
		ParsedTimestamp parsed_timestamp = new ParsedTimestamp(1, 1);
		parsed_timestamp.m_days = m_days;
		parsed_timestamp.m_hours = m_hours;
		parsed_timestamp.m_minutes = m_minutes;
		parsed_timestamp.m_seconds = m_seconds;
		parsed_timestamp.m_milliseconds = m_milliseconds;
		parsed_timestamp.m_microseconds = m_microseconds;
		parsed_timestamp.m_nanoseconds = m_nanoseconds;
		return parsed_timestamp;
	}

	/// <summary>
	/// Returns the span in seconds: the whole seconds, then milli-, micro- and nano-seconds with
	/// three digits each. For example, 1.5 s gives 1.500000000.
	/// </summary>
	public override string ToString() {
		ulong seconds = ((ulong)m_days*24 + m_hours)*3600 + (ulong)m_minutes*60 + m_seconds;
		return seconds.ToString() + "." + m_milliseconds.ToString("D3")
			+ m_microseconds.ToString("D3") + m_nanoseconds.ToString("D3");
	}

	/// <summary>
	/// Sets or returns the number of days in the timestamp.
	/// </summary>
	public uint Days {
		set {
			m_days = value;
		}
		get {
			return m_days;
		}
	}

	/// <summary>
	/// Sets or returns the number of hours in the timestamp.
	/// </summary>
	public uint Hours {
		set {
			m_hours = value;
		}
		get {
			return m_hours;
		}
	}

	/// <summary>
	/// Sets or returns the number of minutes in the timestamp.
	/// </summary>
	public uint Minutes {
		set {
			m_minutes = value;
		}
		get {
			return m_minutes;
		}
	}

	/// <summary>
	/// Sets or returns the number of seconds in the timestamp.
	/// </summary>
	public uint Seconds {
		set {
			m_seconds = value;
		}
		get {
			return m_seconds;
		}
	}

	/// <summary>
	/// Sets or returns the number of milli-seconds in the timestamp.
	/// </summary>
	public uint MilliSeconds {
		set {
			m_milliseconds = value;
		}
		get {
			return m_milliseconds;
		}
	}

	/// <summary>
	/// Sets or returns the number of micro-seconds in the timestamp.
	/// </summary>
	public uint MicroSeconds {
		set {
			m_microseconds = value;
		}
		get {
			return m_microseconds;
		}
	}

	/// <summary>
	/// Sets or returns the number of nano-seconds in the timestamp.
	/// </summary>
	public uint NanoSeconds {
		set {
			m_nanoseconds = value;
		}
		get {
			return m_nanoseconds;
		}
	}
}
}
