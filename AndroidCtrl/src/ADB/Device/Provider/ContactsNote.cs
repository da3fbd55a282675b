using System.Collections.Generic;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common notes entry.
/// </summary>
public class ContactsNote : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsNote"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsNote"/> record.</param>
    public ContactsNote(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    public string Note { set => Data1 = value; get => Data1; }
}
