using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Manager
{
    // https://developer.android.com/guide/topics/data/install-location.html
    public enum InstallLocation
    {
        /// <summary>
        /// Error
        /// </summary>
        Error = -1,

        /// <summary>
        /// The system chooses the best location for your application based on a variety of factors, 
        /// such as the version of the platform that is running on the device. Generally, apps are 
        /// installed to internal storage by default. However, if the internal storage is full, 
        /// then the system installs the app to external storage.
        /// 
        /// Once installed, the user can move the application between internal and external storage 
        /// or use a system app such as the Settings application.
        /// 
        /// If you do not specify either of these options, then “auto” is the default.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Caution: If you choose this behavior, your application will not install if the internal 
        /// storage is full, which might be a common situation on some devices.
        ///
        /// The package file is installed into the device internal storage. If there is not sufficient 
        /// internal storage, then the installation fails. Once installed, the user cannot move the 
        /// app to external storage. 
        /// 
        /// Neither the app's UI nor the contents of its .apk file can be moved to external storage.
        /// </summary>
        Internal = 1,

        /// <summary>
        /// This allows the app to be installed onto external storage.
        /// 
        /// As of Android 2.2 (API level 8), this option is supported, though you should ensure 
        /// that your installLocation is "auto" by default because external storage may not always 
        /// be available. 
        /// 
        /// Caution: Although your app may install onto the external storage, the Android system 
        /// prefers internal storage and the system may remove your app from external storage if 
        /// internal storage becomes full.
        /// </summary>
        External = 2
    }
}
