/*
 * An installed package, given by its name, its file path and its installer, all as strings.
 */
namespace AndroidCtrl.ADB.Device.Manager
{
    public interface IPackage
    {
        #region Properties

        string Installer
        {
            get;
        }

        string Path
        {
            get;
        }

        string Name
        {
            get;
        }

        #endregion
    }
}
