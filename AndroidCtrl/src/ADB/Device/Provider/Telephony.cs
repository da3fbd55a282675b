namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// An empty part of <see cref="Provider"/>: it has no members.
/// </summary>
public sealed class Telephony
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Telephony"/> class.
    /// </summary>
    /// <param name="adb">The client of the device; it is not kept.</param>
    internal Telephony(IADBClient adb)
    {
    }
}
