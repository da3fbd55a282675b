/*
 * An instrumentation entry on the device, given by its path, its activity and its owning package.
 */
namespace AndroidCtrl.ADB.Device.Manager
{
    public interface IInstrumentation
    {
        #region Properties

        string Path
        {
            get;
        }

        string Activity
        {
            get;
        }

        string Package
        {
            get;
        }

        #endregion
    }
}
