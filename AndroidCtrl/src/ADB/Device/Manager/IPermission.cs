/*
 * A permission as listed by the device, with its owning package, readable label, description and
 * protection level, all held as strings.
 */
namespace AndroidCtrl.ADB.Device.Manager
{
    public interface IPermission
    {
        #region Properties

        string Name
        {
            get;
        }

        string Package
        {
            get;
        }

        string Label
        {
            get;
        }

        string Description
        {
            get;
        }

        string ProtectionLevel
        {
            get;
        }

        #endregion
    }
}
