/*
 * Chat protocols; Custom is -1, so AIM starts at 0 and NetMeeting ends at 8.
 */
namespace AndroidCtrl.ADB.Device.Provider
{
    public enum ContactIMProtocol
    {
        Custom = -1,

        AIM,

        MSN,

        Yahoo,

        Skype,

        QQ,

        GoogleTalk,

        ICQ,

        Jabber,

        NetMeeting
    }
}
