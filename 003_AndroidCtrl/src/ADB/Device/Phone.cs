namespace AndroidCtrl.ADB.Device
{
    /// <summary>
    /// Telephony actions of the device.
    /// </summary>
    public sealed class Phone
    {
        private readonly IADBClient _adb;

        /// <summary>
        /// Initializes a new instance of the <see cref="Phone"/> class.
        /// </summary>
        /// <param name="adb">A class, which manages the device.</param>
        internal Phone(IADBClient adb)
        {
            _adb = adb;
        }
    }
}
