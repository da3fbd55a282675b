namespace AndroidCtrl.ADB.Device
{
    /// <summary>
    /// Reads evidence data (databases, logs) off the device.
    /// </summary>
    public sealed class Forensics
    {
        private readonly IADBClient _adb;

        /// <summary>
        /// Initializes a new instance of the <see cref="Forensics"/> class.
        /// </summary>
        /// <param name="adb">A class, which manages the device.</param>
        internal Forensics(IADBClient adb)
        {
            _adb = adb;
        }
    }
}
