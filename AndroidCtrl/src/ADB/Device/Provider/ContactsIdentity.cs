using System.Collections.Generic;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents either an aggregate or raw contact identity on the source account.
/// </summary>
public class ContactsIdentity : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsIdentity"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsIdentity"/> record.</param>
    public ContactsIdentity(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Gets or sets the identity of the source.
    /// </summary>
    /// <remarks>
    /// Required field.<br />The value must be set.
    /// </remarks>
    public string Identity { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Gets or sets the namespace of the source.
    /// </summary>
    /// <remarks>
    /// Required field.<br />The value must be set. Ex. "com.android.exchange".
    /// </remarks>
    public string Namespace { set => Data2 = value; get => Data2; }
}
