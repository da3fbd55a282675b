/*
 * Phone number types numbered from Custom at 0: Work is 3, Main is 12 and MMS is 20, so inserting
 * a member shifts every later value.
 */
namespace AndroidCtrl.ADB.Device.Provider
{
    public enum ContactPhoneType
    {
        Custom,

        Home,

        Mobile,

        Work,

        FaxWork,

        FaxHome,

        Pager,

        Other,

        Callback,

        Car,

        CompanyMain,

        ISDN,

        Main,

        FaxOther,

        Radio,

        Telex,

        TTYtdd,

        WorkMobile,

        WorkPager,

        Assistant,

        MMS
    }
}
