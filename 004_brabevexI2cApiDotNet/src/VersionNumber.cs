namespace brabevex.I2cApi.DotNet {
using System;

/// <summary>
/// Represents a version number consisting of major, minor and build parts.
/// </summary>
public sealed class VersionNumber : ICloneable {
	/// <summary>
	/// The major part of the version number.
	/// </summary>
	public byte major;
	/// <summary>
	/// The minor part of the version number.
	/// </summary>
	public byte minor;
	/// <summary>
	/// The build part of the version number.
	/// </summary>
	public byte build;

	/// <summary>
	/// Clones this version number.
	/// </summary>
	public object Clone() {
		// The parts are value types, so this copy shares no state with the original.
		VersionNumber cp = new VersionNumber();
		cp.major = major;
		cp.minor = minor;
		cp.build = build;
		return cp;
	}
}
}
