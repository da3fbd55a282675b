/*
 * Shell protocol version in use; None is zero and the default.
 */
namespace AndroidCtrl.ADB.Device.Shell
{
    public enum ShellVersion
    {
        None,

        V1,

        V2
    }
}
