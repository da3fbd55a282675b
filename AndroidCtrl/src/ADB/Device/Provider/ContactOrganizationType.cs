/*
 * Organization types: Custom is 0, Work is 1 and Other is 2.
 */
namespace AndroidCtrl.ADB.Device.Provider
{
    public enum ContactOrganizationType
    {
        Custom,

        Work,

        Other
    }
}
