/*
 * Nickname kinds, from Custom at zero to Initials at five.
 */
namespace AndroidCtrl.ADB.Device.Provider
{
    public enum ContactNicknameType
    {
        Custom,

        Default,

        OtherName,

        MaidenName,

        ShortName,

        Initials
    }
}
