namespace AndroidCtrl
{
    /// <summary>
    ///     Provides information about a device that was removed.
    /// </summary>
    public class DeviceRemovedEventArgs : EventArgs
    {
        /// <summary>
        ///     Initialise a new <see cref="DeviceRemovedEventArgs" /> instance using the provided
        ///     <paramref name="deviceMode" /> and <paramref name="deviceID" />.
        /// </summary>
        /// <param name="deviceMode">The device mode before it was removed.</param>
        /// <param name="deviceID">The device unique identification number.</param>
        public DeviceRemovedEventArgs(DeviceMode deviceMode, string deviceID)
        {
            Mode = deviceMode;
            ID = deviceID;
        }

        /// <summary>
        ///     Gets the last device mode before it was removed.
        /// </summary>
        public DeviceMode Mode { get; }

        /// <summary>
        ///     Gets the device unique identification number.
        /// </summary>
        public string ID { get; }
    }
}
