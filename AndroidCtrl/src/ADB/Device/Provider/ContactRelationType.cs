/*
 * Relationship types numbered from Custom at 0 to Spouse at 14; for example Father is 5 and Mother
 * is 8.
 */
namespace AndroidCtrl.ADB.Device.Provider
{
    public enum ContactRelationType
    {
        Custom,

        Assistant,

        Brother,

        Child,

        DomesticPartner,

        Father,

        Friend,

        Manager,

        Mother,

        Parent,

        Partner,

        ReferredBy,

        Relative,

        Sister,

        Spouse
    }
}
