/*
 * SIP address types, from Custom at zero to Other at three.
 */
namespace AndroidCtrl.ADB.Device.Provider
{
    public enum ContactSipAddressType
    {
        Custom,

        Home,

        Work,

        Other
    }
}
