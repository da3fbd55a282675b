namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// Provides access to the telephony provider's data (SMS, MMS, calls).
/// </summary>
public sealed class Telephony
{
    private readonly IADBClient _adb;

    /// <summary>
    /// Initializes a new instance of the <see cref="Telephony"/> class.
    /// </summary>
    /// <param name="adb">A class, which manages the device.</param>
    internal Telephony(IADBClient adb)
    {
        _adb = adb;
    }
}
