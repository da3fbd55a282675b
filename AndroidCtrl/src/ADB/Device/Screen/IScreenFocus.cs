/*
 * The activity and the package that hold screen focus, both given as strings.
 */
namespace AndroidCtrl.ADB.Device.Screen
{
    public interface IScreenFocus
    {
        #region Properties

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
