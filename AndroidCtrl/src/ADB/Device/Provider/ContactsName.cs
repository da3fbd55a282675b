using System.Collections.Generic;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common data column consisting of "Data1"
/// </summary>
public class ContactsName : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsName"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsName"/> record.</param>
    public ContactsName(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Provides the display name of the contact
    /// </summary>
    public string DisplayName { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Provides the given name of the contact
    /// </summary>
    public string GivenName { set => Data2 = value; get => Data2; }

    /// <summary>
    /// Provides the family/lastname of the contact
    /// </summary>
    public string FamilyName { set => Data3 = value; get => Data3; }


    /// <summary>
    /// Provides the perfix/title of the contact
    /// </summary>
    public string Prefix { set => Data4 = value; get => Data4; }

    /// <summary>
    /// Provides the middle name of the contact
    /// </summary>
    public string MiddleName { set => Data5 = value; get => Data5; }

    /// <summary>
    /// Provides the suffix of the contact
    /// </summary>
    public string Suffix { set => Data6 = value; get => Data6; }

    /// <summary>
    /// Provides the phonetic given name of the contact
    /// </summary>
    public string PhoneticGivenName { set => Data7 = value; get => Data7; }

    /// <summary>
    /// Provides the phonetic middle name of the contact
    /// </summary>
    public string PhoneticMiddleName { set => Data8 = value; get => Data8; }

    /// <summary>
    /// Provides the phonetic family/lastname of the contact
    /// </summary>
    public string PhoneticFamilyName { set => Data9 = value; get => Data9; }
}
