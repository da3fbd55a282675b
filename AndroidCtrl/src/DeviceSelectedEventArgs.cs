namespace AndroidCtrl
{
    /// <summary>
    ///     Provides information about a device that was selected.
    /// </summary>
    public class DeviceSelectedEventArgs : EventArgs
    {
        /// <summary>
        ///     Initialise a new <see cref="DeviceSelectedEventArgs" /> instance using the provided
        ///     <paramref name="deviceMode" /> and <paramref name="deviceID" />.
        /// </summary>
        /// <param name="deviceMode">The mode of the selected device.</param>
        /// <param name="deviceID">The unique identification number of the selected device.</param>
        public DeviceSelectedEventArgs(DeviceMode deviceMode, string deviceID)
        {
            Mode = deviceMode;
            ID = deviceID;
        }

        /// <summary>
        ///     Gets the mode of the selected device.
        /// </summary>
        public DeviceMode Mode { get; }

        /// <summary>
        ///     Gets the unique identification number of the selected device.
        /// </summary>
        public string ID { get; }
    }
}
