using System.Collections.Generic;
using System.Globalization;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common SIP address entry.
/// </summary>
public class ContactsSipAddress : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsSipAddress"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsSipAddress"/> record.</param>
    public ContactsSipAddress(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Gets or sets the SIP address.
    /// </summary>
    public string SipAddress { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Gets or sets the type of the address (<see cref="ContactSipAddressType"/>)
    /// </summary>
    public ContactSipAddressType Type { set => Data2 = string.Format(CultureInfo.InvariantCulture, "{0}", (int)value); get => GetSipAddressType(Data2); }

    /// <summary>
    /// Gets or sets the custom value.
    /// </summary>
    public string Label { set => Data3 = value; get => Data3; }

    private static ContactSipAddressType GetSipAddressType(string typeID)
    {
        return int.TryParse(typeID, out int parsedInt) ? parsedInt switch
        {
            1 => ContactSipAddressType.Home,
            2 => ContactSipAddressType.Work,
            3 => ContactSipAddressType.Other,
            _ => ContactSipAddressType.Custom,
        } : ContactSipAddressType.Custom;
    }

}
