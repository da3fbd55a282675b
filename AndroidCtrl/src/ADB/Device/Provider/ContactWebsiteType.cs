/*
 * Website types, from Custom at zero to Other at seven.
 */
namespace AndroidCtrl.ADB.Device.Provider
{
    public enum ContactWebsiteType
    {
        Custom,

        Homepage,

        Blog,

        Profile,

        Home,

        Work,

        FTP,

        Other
    }
}
