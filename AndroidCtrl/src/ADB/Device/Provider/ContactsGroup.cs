using System.Collections.Generic;
using System.Globalization;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a groupmembership
/// </summary>
public class ContactsGroup : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsGroup"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsGroup"/> record.</param>
    public ContactsGroup(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Gets or sets the identifier of which group this entry represents. (Required field)
    /// </summary>
    /// <remarks>
    /// References <see cref="Groups.ID"/>.
    /// </remarks>
    public long GroupRowID { set => Data1 = string.Format(CultureInfo.InvariantCulture, "{0}", value); get => long.TryParse(Data1, out long parsedLong) ? parsedLong : -1; }
}
