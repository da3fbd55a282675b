using System.Collections.Generic;
using System.Globalization;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common organization entry.
/// </summary>
public class ContactsOrganization : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsOrganization"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsOrganization"/> record.</param>
    public ContactsOrganization(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Gets or sets the name of the organization.
    /// </summary>
    public string Organization { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Gets or sets the type of the entre.
    /// </summary>
    public ContactOrganizationType Type { set => Data2 = string.Format(CultureInfo.InvariantCulture, "{0}", (int)value); get => GetOrganizationType(Data2); }

    /// <summary>
    /// Gets or sets the custom value.
    /// </summary>
    public string Label { set => Data3 = value; get => Data3; }

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    public string Title { set => Data4 = value; get => Data4; }

    /// <summary>
    /// Gets or sets the department.
    /// </summary>
    public string Department { set => Data5 = value; get => Data5; }

    /// <summary>
    /// Gets or sets the job description.
    /// </summary>
    public string JobDescription { set => Data6 = value; get => Data6; }

    /// <summary>
    /// Gets or sets the symbol.
    /// </summary>
    public string Symbol { set => Data7 = value; get => Data7; }

    /// <summary>
    /// Gets or sets the phonetic name.
    /// </summary>
    public string PhoneticName { set => Data8 = value; get => Data8; }

    /// <summary>
    /// Gets or sets the office location.
    /// </summary>
    public string OfficeLocation { set => Data9 = value; get => Data9; }


    /// <summary>
    /// Gets or sets the phonetic style.
    /// </summary>
    public string PhoneticNameStyle { set => Data10 = value; get => Data10; }

    private static ContactOrganizationType GetOrganizationType(string typeID)
    {
        return int.TryParse(typeID, out int parsedInt) ? parsedInt switch
        {
            1 => ContactOrganizationType.Work,
            2 => ContactOrganizationType.Other,
            _ => ContactOrganizationType.Custom,
        } : ContactOrganizationType.Custom;
    }
}
