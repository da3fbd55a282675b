using System.Collections.Generic;
using System.Globalization;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common related name entry
/// </summary>
public class ContactsRelation : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsRelation"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsRelation"/> record.</param>
    public ContactsRelation(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Gets or sets the name of the person.
    /// </summary>
    public string Relation { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Gets or sets the kind of relative (<see cref="ContactRelationType"/>)
    /// </summary>
    public ContactRelationType Type { set => Data2 = string.Format(CultureInfo.InvariantCulture, "{0}", (int)value); get => GetRelationType(Data2); }

    /// <summary>
    /// Gets or sets the custom value of a type  <see cref="ContactRelationType.Custom"/>.
    /// </summary>
    public string Label { set => Data3 = value; get => Data3; }

    private static ContactRelationType GetRelationType(string typeID)
    {
        return int.TryParse(typeID, out int parsedInt) ? parsedInt switch
        {
            1 => ContactRelationType.Assistant,
            2 => ContactRelationType.Brother,
            3 => ContactRelationType.Child,
            4 => ContactRelationType.DomesticPartner,
            5 => ContactRelationType.Father,
            6 => ContactRelationType.Friend,
            7 => ContactRelationType.Manager,
            8 => ContactRelationType.Mother,
            9 => ContactRelationType.Parent,
            10 => ContactRelationType.Partner,
            11 => ContactRelationType.ReferredBy,
            12 => ContactRelationType.Relative,
            13 => ContactRelationType.Sister,
            14 => ContactRelationType.Spouse,
            _ => ContactRelationType.Custom,
        } : ContactRelationType.Custom;
    }
}
