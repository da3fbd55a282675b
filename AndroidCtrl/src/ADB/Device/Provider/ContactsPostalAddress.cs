using System.Collections.Generic;
using System.Globalization;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common postal address entry.
/// </summary>
public class ContactsPostalAddress : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsPostalAddress"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsPostalAddress"/> record.</param>
    public ContactsPostalAddress(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Gets or sets the formatted address.
    /// </summary>
    public string FormattedAddress { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Gets or sets the type of the address.
    /// </summary>
    public ContactPostalAddressType Type { set => Data2 = string.Format(CultureInfo.InvariantCulture, "{0}", (int)value); get => GetPostalAddressType(Data2); }

    /// <summary>
    /// Gets or sets the custom value.
    /// </summary>
    public string Label { set => Data3 = value; get => Data3; }

    /// <summary>
    /// Gets or sets the street.
    /// </summary>
    public string Street { set => Data4 = value; get => Data4; }

    /// <summary>
    /// Gets or sets the POB.
    /// </summary>
    public string POBox { set => Data5 = value; get => Data5; }

    /// <summary>
    /// Gets or sets the neighborhood.
    /// </summary>
    public string Neighborhood { set => Data6 = value; get => Data6; }

    /// <summary>
    /// Gets or sets the city.
    /// </summary>
    public string City { set => Data7 = value; get => Data7; }

    /// <summary>
    /// Gets or sets the region.
    /// </summary>
    public string Region { set => Data8 = value; get => Data8; }

    /// <summary>
    /// Gets or sets the postcode.
    /// </summary>
    public string Postcode { set => Data9 = value; get => Data9; }

    /// <summary>
    /// Gets or sets the country.
    /// </summary>
    public string Country { set => Data10 = value; get => Data10; }

    private static ContactPostalAddressType GetPostalAddressType(string typeID)
    {
        return int.TryParse(typeID, out int parsedInt) ? parsedInt switch
        {
            1 => ContactPostalAddressType.Home,
            2 => ContactPostalAddressType.Work,
            3 => ContactPostalAddressType.Other,
            _ => ContactPostalAddressType.Custom,
        } : ContactPostalAddressType.Custom;
    }
}
