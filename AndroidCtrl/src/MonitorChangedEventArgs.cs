namespace AndroidCtrl
{
    /// <summary>
    ///     Provides information about the changes caused by a <see cref="MonitorMode" />.
    /// </summary>
    public class MonitorChangedEventArgs : EventArgs
    {
        /// <summary>
        ///     Initialise a new <see cref="MonitorChangedEventArgs" /> instance using the provided
        ///     <paramref name="monitorMode" /> and <paramref name="devices" />.
        /// </summary>
        /// <param name="monitorMode">The monitor mode that discovered the changes.</param>
        /// <param name="devices">The collection of discovered changes.</param>
        public MonitorChangedEventArgs(MonitorMode monitorMode, IEnumerable<IDeviceInfo> devices)
        {
            Mode = monitorMode;
            Devices = devices;
        }

        /// <summary>
        ///     Gets the monitor mode that discovered the changes.
        /// </summary>
        public MonitorMode Mode { get; }

        /// <summary>
        ///     Gets the collection of discovered changes.
        /// </summary>
        public IEnumerable<IDeviceInfo> Devices { get; }
    }
}
