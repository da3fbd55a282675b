using System.Collections.Generic;
using System.Globalization;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common nickname entry.
/// </summary>
public class ContactsNickname : ContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsNickname"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsNickname"/> record.</param>
    public ContactsNickname(IDictionary<string, string> structure) : base(structure) { }

    /// <summary>
    /// Gets or sets the nickname.
    /// </summary>
    public string Nickname { set => Data1 = value; get => Data1; }

    /// <summary>
    /// Gets or sets the type of the nickname.
    /// </summary>
    public ContactNicknameType Type { set => Data2 = string.Format(CultureInfo.InvariantCulture, "{0}", (int)value); get => GetNicknameType(Data2); }

    /// <summary>
    /// Gets or sets a custom value.
    /// </summary>
    public string Label { set => Data3 = value; get => Data3; }

    private static ContactNicknameType GetNicknameType(string typeID)
    {
        return int.TryParse(typeID, out int parsedInt) ? parsedInt switch
        {
            1 => ContactNicknameType.Default,
            2 => ContactNicknameType.OtherName,
            3 => ContactNicknameType.MaidenName,
            4 => ContactNicknameType.ShortName,
            5 => ContactNicknameType.Initials,
            _ => ContactNicknameType.Custom,
        } : ContactNicknameType.Custom;
    }
}
