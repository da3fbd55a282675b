namespace AndroidCtrl.ADB.Device.Provider;

/// <summary>
/// Provides access to databases of common information types such as contact information.
/// </summary>
public sealed class Provider
{
    private readonly object syncContacts = new();
    private readonly object syncTelephony = new();
    private readonly IADBClient _adb;

    private Contacts _contacts;
    private Telephony _telephony;

    /// <summary>
    /// Initializes a new instance of the <see cref="Provider"/> class.
    /// </summary>
    /// <param name="adb">A class, which manages the device.</param>
    internal Provider(IADBClient adb)
    {
        _adb = adb;
    }

    /// <summary>
    /// Gets the contacts.
    /// </summary>
    public Contacts Contacts
    {
        get
        {
            lock (syncContacts)
            {
                return _contacts ?? (_contacts = new Contacts(_adb));
            }
        }
    }

    /// <summary>
    /// Gets the telephony.
    /// </summary>
    public Telephony Telephony
    {
        get
        {
            lock (syncTelephony)
            {
                return _telephony ?? (_telephony = new Telephony(_adb));
            }
        }
    }
}
