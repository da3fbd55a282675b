namespace AndroidCtrl.ADB.Device
{
    /// <summary>
    /// An empty part of <see cref="Device"/>: it has no members.
    /// </summary>
    public sealed class Phone
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Phone"/> class.
        /// </summary>
        /// <param name="adb">The client of the device; it is not kept.</param>
        internal Phone(IADBClient adb)
        {
        }
    }
}
