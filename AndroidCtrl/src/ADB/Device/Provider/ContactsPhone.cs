using System.Collections.Generic;
using System.Globalization;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common data column consisting of "Data1"
/// </summary>
public class ContactsPhone : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsPhone"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsPhone"/> record.</param>
    public ContactsPhone(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Provides the phone number
    /// </summary>
    public string Phone { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Provides the phone number type.<br />
    /// Custom values are as defined in <see cref="Label"/>
    /// </summary>
    public ContactPhoneType Type { set => Data2 = string.Format(CultureInfo.InvariantCulture, "{0}", (int)value); get => GetPhoneType(Data2); }

    /// <summary>
    /// Provides a user defined label
    /// </summary>
    public string Label { set => Data3 = value; get => Data3; }

    private static ContactPhoneType GetPhoneType(string typeID)
    {
        return int.TryParse(typeID, out int parsedInt) ? parsedInt switch
        {
            1 => ContactPhoneType.Home,
            2 => ContactPhoneType.Mobile,
            3 => ContactPhoneType.Work,
            4 => ContactPhoneType.FaxWork,
            5 => ContactPhoneType.FaxHome,
            6 => ContactPhoneType.Pager,
            7 => ContactPhoneType.Other,
            8 => ContactPhoneType.Callback,
            9 => ContactPhoneType.Car,
            10 => ContactPhoneType.CompanyMain,
            11 => ContactPhoneType.ISDN,
            12 => ContactPhoneType.Main,
            13 => ContactPhoneType.FaxOther,
            14 => ContactPhoneType.Radio,
            15 => ContactPhoneType.Telex,
            16 => ContactPhoneType.TTYtdd,
            17 => ContactPhoneType.WorkMobile,
            18 => ContactPhoneType.WorkPager,
            19 => ContactPhoneType.Assistant,
            20 => ContactPhoneType.MMS,
            _ => ContactPhoneType.Custom,
        } : ContactPhoneType.Custom;
    }
}
