using System;

namespace AndroidCtrl.ADB.Device.Manager
{
    /// <summary>
    /// Listing flags.
    /// </summary>
    [Flags]
    public enum PackageListArgs
    {
        None = 0,

        /// <summary>
        /// Only list disabled packages.
        /// </summary>
        Disabled = 1,

        /// <summary>
        /// Only list enabled packages.
        /// </summary>
        Enabled = 2,

        Installer = 4,

        /// <summary>
        /// Only list system packages.
        /// </summary>
        System = 8,

        /// <summary>
        /// Only list third party packages.
        /// </summary>
        ThirdParty = 16,

        /// <summary>
        /// Only list uninstalled packages .
        /// </summary>
        Uninstalled = 32
    }
}
