namespace AndroidCtrl.ADB.Device
{
    /// <summary>
    /// Builds OpenRecoveryScript command files for the recovery.
    /// </summary>
    public sealed class OpenRecoveryScript
    {
        private readonly IADBClient _adb;

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenRecoveryScript"/> class.
        /// </summary>
        /// <param name="adb">A class, which manages the device.</param>
        internal OpenRecoveryScript(IADBClient adb)
        {
            _adb = adb;
        }
    }
}
