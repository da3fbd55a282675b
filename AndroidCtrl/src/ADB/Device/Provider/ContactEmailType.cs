/*
 * Email address types; values count up from Custom at zero.
 */
namespace AndroidCtrl.ADB.Device.Provider
{
    public enum ContactEmailType
    {
        Custom,

        Home,

        Work,

        Other,

        Mobile
    }
}
