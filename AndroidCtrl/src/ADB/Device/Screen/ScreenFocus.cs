namespace AndroidCtrl.ADB.Device.Screen
{
    /// <summary>
    /// Represents the screen focus container.
    /// </summary>
    public class ScreenFocus : IScreenFocus
    {
        /// <summary>
        /// Initialize a new isntance of <see cref="ScreenFocus"/> class.
        /// </summary>
        /// <param name="package">The package name, represents the package information of an executed <b>.apk</b>.</param>
        /// <param name="activity">The activity name, represents a single screen in a user interface of an executed <b>.apk</b>.</param>
        public ScreenFocus(string package, string activity)
        {
            Activity = activity;
            Package = package;
        }

        ///<inheritdoc/>
        public string Activity
        {
            get;
        }

        ///<inheritdoc/>
        public string Package
        {
            get;
        }
    }
}
