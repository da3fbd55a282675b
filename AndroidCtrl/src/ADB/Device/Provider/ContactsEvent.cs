using System.Collections.Generic;
using System.Globalization;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common data column consisting of "Data1"
/// </summary>
public class ContactsEvent : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsEvent"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsEvent"/> record.</param>
    public ContactsEvent(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Gets or sets the string containing the user's event
    /// </summary>
    /// <remarks>
    /// this should be in contact-app's own format, which is specified in RFC2445 vCard and looks like "2008-01-02" or "--1230". <a href="https://github.com/android/platform_packages_providers_contactsprovider/blob/master/src/com/android/providers/contacts/ContactsProvider2.java#L8284">ContactsContentValues2.java#L8284</a>
    /// </remarks>
    public string Event { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Gets or sets the kind of the event (<see cref="ContactEventType"/>).
    /// </summary>
    /// <remarks>
    /// Allowed values: Anniversary, Birthday and Custom (<see cref="Label"/>) <a href="https://github.com/android/platform_packages_providers_contactsprovider/blob/master/src/com/android/providers/contacts/ContactsProvider2.java#L8282">ContactsContentValues2.java#L8282</a>
    /// </remarks>
    public ContactEventType Type { set => Data2 = string.Format(CultureInfo.InvariantCulture, "{0}", (int)value); get => GetEventType(Data2); }

    /// <summary>
    /// Gets or sets the custom value of a user-defined event type.
    /// </summary>
    /// <remarks>
    /// It must only be set when <see cref="Type"/> is <see cref="ContactEventType.Custom"/>.
    /// </remarks>
    public string Label { set => Data3 = value; get => Data3; }

    private static ContactEventType GetEventType(string typeID)
    {
        return int.TryParse(typeID, out int parsedInt) ? parsedInt switch
        {
            1 => ContactEventType.Anniversary,
            2 => ContactEventType.Other,
            3 => ContactEventType.Birthday,
            _ => ContactEventType.Custom
        } : ContactEventType.Custom;
    }
}
