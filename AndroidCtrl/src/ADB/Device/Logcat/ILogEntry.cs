/*
 * One parsed logcat line. Every field, including PID, TID and Time, is held as a string, so
 * numeric or time parsing is left to the consumer.
 */
namespace AndroidCtrl.ADB.Device.Logcat
{
    public interface ILogEntry
    {
        #region Properties

        string Info
        {
            get;
        }

        string Name
        {
            get;
        }

        string PID
        {
            get;
        }

        string TID
        {
            get;
        }

        string Time
        {
            get;
        }

        string Type
        {
            get;
        }

        #endregion
    }
}
