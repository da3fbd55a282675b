using System;

namespace AndroidCtrl.ADB.Device.Manager
{
    // https://developer.android.com/reference/android/content/pm/PackageManager.html#INSTALL_ALLOW_DOWNGRADE
    /// <summary>
    /// Bits that can be set for InstallerPackageFlags.
    /// </summary>
    [Flags]
    public enum PackageInstallArgs
    {
        /// <summary>
        /// No InstallerPackageFlags are set.
        /// </summary>
        None = 0,
        //
        // Summary:
        //     Flag parameter for flags parameter in PackageInstaller.SessionParams.SetInstallFlags(int):
        //     indicate that this session should be committed if APK version codes are lower
        //     than that of installed versions.
        Downgrade = 1,
        //
        // Summary:
        //     Flag parameter for flags parameter in PackageInstaller.SessionParams.SetInstallFlags(int):
        //     indicate that this session should automatically granted requested runtime permissions
        //     to the package that is being installed.
        GrantAll = 2,
        ForwardLock = 4,
        //
        // Summary:
        //     Flag parameter for flags parameter in PackageInstaller.SessionParams.SetInstallFlags(int):
        //     indicates that this session is live updating an existing package.
        Reinstall = 8,
        Partial = 16,
        //
        // Summary:
        //     Flag parameter for flags parameter in PackageInstaller.SessionParams.SetInstallFlags(int):
        //     indicate that this session is to install the package on the SD card.
        SDCard = 32,
        TestPackage = 64,
        NoStreaming = 8192
    }
}
