namespace brabevex.I2cApi.DotNet {
using System;
/// <summary>
/// Holds no members here; it only reserves the name inside this namespace.
/// </summary>
internal sealed class Convert {
}
}
