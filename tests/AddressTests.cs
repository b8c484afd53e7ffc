/*
 * Checks the value types behind addressing and timing: how I2cAddress values compare, print, step
 * and refuse numbers too wide for their width, how an I2cAddressRange tests membership and overlap
 * and lists its members, and how a ParsedTimestamp turns ticks and a timebase into seconds.
 */
using System.Collections;
using brabevex.I2cApi.DotNet;
using Xunit;

// The test classes share the temp folder and the stand-in's environment, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AddressTests
{
	[Fact]
	public void SevenBitAddressesSortBelowTenBitOnes()
	{
		// Every 7-bit address sorts below every 10-bit one, so even 0x7F is less than 10-bit
		// 0x000. The same number in two widths is not equal, as the 0x50 pair shows.
		Assert.True(new I2cAddress(0x7F, false) < new I2cAddress(0x000, true));
		Assert.True(new I2cAddress(0x10, false) < new I2cAddress(0x11, false));
		Assert.True(new I2cAddress(0x011, true) >= new I2cAddress(0x011, true));
		Assert.False(new I2cAddress(0x50, false) == new I2cAddress(0x050, true));
		Assert.Equal("0x50 (7 bit)", new I2cAddress().ToString());
		Assert.Equal("0x123 (10 bit)", new I2cAddress(0x123, true).ToString());
	}

	[Fact]
	public void IncrementAndDecrementStepOverReservedBlocksAndWrap()
	{
		// Stepping skips 0x04 to 0x07 and 0x78 to 0x7B, so 0x03 goes to 0x08 and 0x77 to 0x7C.
		// After 7-bit 0x7F comes 10-bit 0x000, and 10-bit 0x3FF wraps to 7-bit 0x00; -- undoes
		// each step.
		I2cAddress a = new I2cAddress(0x03, false);
		a++;
		Assert.Equal(new I2cAddress(0x08, false), a);
		a--;
		Assert.Equal(new I2cAddress(0x03, false), a);
		a = new I2cAddress(0x77, false);
		a++;
		Assert.Equal(new I2cAddress(0x7C, false), a);
		a = new I2cAddress(0x7F, false);
		a++;
		Assert.Equal(new I2cAddress(0x000, true), a);
		a--;
		Assert.Equal(new I2cAddress(0x7F, false), a);
		a = new I2cAddress(0x3FF, true);
		a++;
		Assert.Equal(new I2cAddress(0x00, false), a);
		a--;
		Assert.Equal(new I2cAddress(0x3FF, true), a);
	}

	[Fact]
	public void AnAddressBeyondItsWidthIsRefused()
	{
		Assert.Throws<System.ArgumentOutOfRangeException>(() => new I2cAddress(0x80, false));
		Assert.Throws<System.ArgumentOutOfRangeException>(() => new I2cAddress(0x400, true));
	}

	[Fact]
	public void RangeMembershipOverlapAndAddressList()
	{
		I2cAddressRange r = new I2cAddressRange(new I2cAddress(0x02, false), new I2cAddress(0x09, false));
		Assert.True(r.IsInRange(new I2cAddress(0x09, false)));
		Assert.False(r.IsInRange(new I2cAddress(0x0A, false)));
		Assert.False(r.IsInRange(new I2cAddress(0x005, true)));
		Assert.True(r.IsOverlapping(new I2cAddressRange(new I2cAddress(0x09, false), new I2cAddress(0x20, false))));
		Assert.False(r.IsOverlapping(new I2cAddressRange(new I2cAddress(0x0A, false), new I2cAddress(0x20, false))));
		// The list holds the addresses that stepping reaches from start to end, so 0x04 to 0x07
		// are missing.
		ArrayList list = r.I2cAdddressesAsArray;
		Assert.Equal(new object[] { new I2cAddress(0x02, false), new I2cAddress(0x03, false),
			new I2cAddress(0x08, false), new I2cAddress(0x09, false) }, list.ToArray());
		Assert.Throws<ExceptionI2cAddressRange>(() =>
			new I2cAddressRange(new I2cAddress(0x09, false), new I2cAddress(0x02, false)));
	}

	[Fact]
	public void TimestampTextIsSecondsWithNineDecimals()
	{
		// Seconds are ticks divided by the timebase: 75000000 / 50000000 is 1.5, and one tick at
		// 50000000 a second is 20 ns.
		Assert.Equal("1.500000000", new ParsedTimestamp(75000000, 50000000).ToString());
		Assert.Equal("0.000000020", new ParsedTimestamp(1, 50000000).ToString());
		Assert.Equal("3661.000123456", new ParsedTimestamp(3661UL * 1000000000 + 123456, 1000000000).ToString());
	}
}
