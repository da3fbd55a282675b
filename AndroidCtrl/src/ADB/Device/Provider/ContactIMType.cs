/*
 * Chat account types, from Custom at zero to Other at three.
 */
namespace AndroidCtrl.ADB.Device.Provider
{
    public enum ContactIMType
    {
        Custom,

        Home,

        Work,

        Other
    }
}
