using System.Collections.Generic;
using System.Globalization;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common data column consisting of "Data1"
/// </summary>
public class ContactsEmail : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsEmail"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsEmail"/> record.</param>
    public ContactsEmail(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Provides the email address
    /// </summary>
    public string Email { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Provides the email address type.<br />
    /// Custom values are as defined in <see cref="Label"/>
    /// </summary>
    public ContactEmailType Type { set => Data2 = string.Format(CultureInfo.InvariantCulture, "{0}", (int)value); get => GetEmailType(Data2); }

    /// <summary>
    /// Provides a user defined label
    /// </summary>
    public string Label { set => Data3 = value; get => Data3; }

    private static ContactEmailType GetEmailType(string typeID)
    {
        return int.TryParse(typeID, out int parsedInt) ? parsedInt switch
        {
            1 => ContactEmailType.Home,
            2 => ContactEmailType.Work,
            3 => ContactEmailType.Other,
            4 => ContactEmailType.Mobile,
            _ => ContactEmailType.Custom,
        } : ContactEmailType.Custom;
    }
}
