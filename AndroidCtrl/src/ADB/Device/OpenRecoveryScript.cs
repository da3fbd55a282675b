namespace AndroidCtrl.ADB.Device
{
    /// <summary>
    /// An empty part of <see cref="Device"/>: it has no members.
    /// </summary>
    public sealed class OpenRecoveryScript
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenRecoveryScript"/> class.
        /// </summary>
        /// <param name="adb">The client of the device; it is not kept.</param>
        internal OpenRecoveryScript(IADBClient adb)
        {
        }
    }
}
