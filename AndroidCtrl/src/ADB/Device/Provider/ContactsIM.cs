using System.Collections.Generic;
using System.Globalization;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common data column consisting of "Data1"
/// </summary>
public class ContactsIM : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsIM"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsIM"/> record.</param>
    public ContactsIM(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Provides the IM address
    /// </summary>
    public string IM { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Provides the IM address type.<br />
    /// Custom values are as defined in <see cref="Label"/>
    /// </summary>
    public ContactIMType Type { set => Data2 = string.Format(CultureInfo.InvariantCulture, "{0}", (int)value); get => GetIMType(Data2); }

    /// <summary>
    /// Provides a user defined label
    /// </summary>
    public string Label { set => Data3 = value; get => Data3; }

    /// <summary>
    /// Provides the IM service the data in <see cref="IM"/> is referring to. ("Data5" holds this information - <a href="https://github.com/android/platform_packages_providers_contactsprovider/blob/master/src/com/android/providers/contacts/ContactsDatabaseHelper.java#L1042">ContactsDatabaseHelper.java#L1042</a>)
    /// </summary>
    public ContactIMProtocol Protocol { set => Data5 = string.Format(CultureInfo.InvariantCulture, "{0}", (int)value); get => GetIMProtocol(Data5); }

    /// <summary>
    /// Holds the name of the protocol if <see cref="Protocol"/> is set to <see cref="ContactIMProtocol.Custom"/>
    /// </summary>
    public string CustomProtocol { set => Data6 = value; get => Data6; }

    private static ContactIMType GetIMType(string typeID)
    {
        return int.TryParse(typeID, out int parsedInt) ? parsedInt switch
        {
            1 => ContactIMType.Home,
            2 => ContactIMType.Work,
            3 => ContactIMType.Other,
            _ => ContactIMType.Custom,
        } : ContactIMType.Custom;
    }

    private static ContactIMProtocol GetIMProtocol(string typeID)
    {
        return int.TryParse(typeID, out int parsedInt) ? parsedInt switch
        {
            0 => ContactIMProtocol.AIM,
            1 => ContactIMProtocol.MSN,
            2 => ContactIMProtocol.Yahoo,
            3 => ContactIMProtocol.Skype,
            4 => ContactIMProtocol.QQ,
            5 => ContactIMProtocol.GoogleTalk,
            6 => ContactIMProtocol.ICQ,
            7 => ContactIMProtocol.Jabber,
            8 => ContactIMProtocol.NetMeeting,
            _ => ContactIMProtocol.Custom,
        } : ContactIMProtocol.Custom;
    }
}
