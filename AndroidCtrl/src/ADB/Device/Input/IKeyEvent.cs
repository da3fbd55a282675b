/*
 * One key press to send, with a flag that makes it a long press.
 */
namespace AndroidCtrl.ADB.Device.Input
{
    public interface IKeyEvent
    {
        #region Properties

        AKey Key
        {
            get;
        }

        bool LongPress
        {
            get;
        }

        #endregion
    }
}
