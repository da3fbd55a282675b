using System.Collections.Generic;
using System.Globalization;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common website entry.
/// </summary>
public class ContactsWebsite : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsWebsite"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsWebsite"/> record.</param>
    public ContactsWebsite(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Gets or sets the website URL.
    /// </summary>
    public string Website { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Gets or sets the type of website (<see cref="ContactWebsiteType"/>)
    /// </summary>
    public ContactWebsiteType Type { set => Data2 = string.Format(CultureInfo.InvariantCulture, "{0}", (int)value); get => GetWebsiteType(Data2); }

    /// <summary>
    /// Gets or sets the custom value.
    /// </summary>
    public string Label { set => Data3 = value; get => Data3; }

    private static ContactWebsiteType GetWebsiteType(string typeID)
    {
        return int.TryParse(typeID, out int parsedInt) ? parsedInt switch
        {
            1 => ContactWebsiteType.Homepage,
            2 => ContactWebsiteType.Blog,
            3 => ContactWebsiteType.Profile,
            4 => ContactWebsiteType.Home,
            5 => ContactWebsiteType.Work,
            6 => ContactWebsiteType.FTP,
            7 => ContactWebsiteType.Other,
            _ => ContactWebsiteType.Custom,
        } : ContactWebsiteType.Custom;
    }
}
