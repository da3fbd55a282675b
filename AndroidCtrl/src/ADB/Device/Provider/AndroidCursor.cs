/*
 * Kinds of contact data rows to query. None sits in the middle of the list with value 7, so
 * default(AndroidCursor) is ContactEvent, not None.
 */
namespace AndroidCtrl.ADB.Device.Provider
{
    public enum AndroidCursor
    {
        ContactEvent,

        EmailV2,

        Group,

        IM,

        Identity,

        Name,

        Nickname,

        None,

        Note,

        Organization,

        PhoneV2,

        Photo,

        PostalAddressV2,

        Relation,

        SipAddress,

        Website
    }
}
