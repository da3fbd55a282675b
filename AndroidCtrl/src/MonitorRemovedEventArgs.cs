namespace AndroidCtrl
{
    /// <summary>
    ///     Provides information about the changes caused by a <see cref="MonitorMode" />.
    /// </summary>
    public class MonitorRemovedEventArgs : EventArgs
    {
        /// <summary>
        ///     Initialise a new <see cref="MonitorRemovedEventArgs" /> instance using the provided
        ///     <paramref name="monitorMode" /> and <paramref name="devices" />.
        /// </summary>
        /// <param name="monitorMode">The monitor mode that discovered one or more devices.</param>
        /// <param name="devices">The collection of lost devices.</param>
        public MonitorRemovedEventArgs(MonitorMode monitorMode, IEnumerable<IDeviceInfo> devices)
        {
            Mode = monitorMode;
            Devices = devices;
        }

        /// <summary>
        ///     Gets the monitor mode that discovered one or more devices.
        /// </summary>
        public MonitorMode Mode { get; }

        /// <summary>
        ///     Gets the collection of lost devices.
        /// </summary>
        public IEnumerable<IDeviceInfo> Devices { get; }
    }
}
