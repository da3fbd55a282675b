/*
 * Contact date types, from Custom at zero to Birthday at three.
 */
namespace AndroidCtrl.ADB.Device.Provider
{
    public enum ContactEventType
    {
        Custom,

        Anniversary,

        Other,

        Birthday
    }
}
