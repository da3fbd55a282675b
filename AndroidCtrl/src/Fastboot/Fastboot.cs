using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using AndroidCtrl.Internal;
using AndroidCtrl.ProcessModels;

namespace AndroidCtrl.Fastboot
{
    /// <summary>
    /// The main <see cref="Fastboot" /> class: finds the fastboot binary, lists the devices in fastboot mode and
    /// hands out one <see cref="FastbootClient"/> per device.
    /// </summary>
    public static class Fastboot
    {
        #region Fields

        private const int BASE_TIMEOUT = 30000;
        private static readonly string _defaultFilename = "fastboot" + (PlatformDetector.IsWin32 ? ".exe" : string.Empty);
        private static readonly ConcurrentDictionary<string, FastbootClient> _instances = new ConcurrentDictionary<string, FastbootClient>();
        private static string? _path;
        private static ADB.Sockets.Monitor? _monitor;
        private static readonly object syncInstance = new object();
        private static readonly object syncMonitor = new object();
        private static readonly object syncPath = new object();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the <see cref="IMonitor" /> instance that watches the devices in fastboot mode.
        /// </summary>
        /// <returns>
        ///   <see cref="Monitor" />
        /// </returns>
        public static IMonitor Monitor
        {
            get
            {
                lock (syncMonitor) { return _monitor ??= new ADB.Sockets.Monitor(MonitorMode.Fastboot, DeviceMode.Fastboot, Devices, Update); }
            }
        }

        /// <summary>
        /// Gets or sets the local full path to the fastboot command line binary (.exe on Windows).
        /// </summary>
        /// <value>
        ///   Fastboot command line binary path.
        /// </value>
        public static string PATH_BINARY
        {
            get
            {
                lock (syncPath) { return _path ??= Helper.FindPlatformTool(_defaultFilename); }
            }
            set
            {
                lock (syncPath) { _path = value; }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Drops every <see cref="FastbootClient" /> instance.
        /// </summary>
        /// <param name="keepAlive"><see langword="true"/> leaves the <see cref="Monitor"/> running; otherwise it is closed and dropped.</param>
        public static void Destroy(bool keepAlive = false)
        {
            foreach (var client in _instances)
                client.Value.State = DeviceState.Offline;

            _instances.Clear();

            if (keepAlive)
                return;

            lock (syncMonitor)
            {
                if (_monitor != null)
                {
                    _monitor.Dispose();
                    _monitor = null;
                }
            }
        }

        /// <summary>
        /// Lists the devices in fastboot mode (<c>fastboot devices</c>).
        /// </summary>
        /// <returns>
        ///   <see cref="IEnumerable{IDeviceInfo}" /> class; empty if the binary doesn't exist.
        /// </returns>
        public static IEnumerable<IDeviceInfo> Devices()
        {
            string binary = PATH_BINARY;
            if (!File.Exists(binary))
                yield break;

            foreach (var line in General.ExecuteBGv2(binary, "devices", BASE_TIMEOUT))
            {
                var groups = Regex.Match(line, @"^(?<SERIAL>\S+)\s+(?<STATE>[a-zA-Z]+)").Groups;

                if (string.IsNullOrEmpty(groups["SERIAL"].Value))
                    continue;

                var state = groups["STATE"].Value.StartsWith("fastboot", StringComparison.OrdinalIgnoreCase) ? DeviceState.Fastboot :
                    Enum.TryParse<DeviceState>(groups["STATE"].Value, true, out var s) ? s : DeviceState.Unknown;

                yield return new DeviceInfo(DeviceMode.Fastboot, groups["SERIAL"].Value, state, string.Empty, string.Empty, string.Empty, -1);
            }
        }

        /// <summary>
        /// Gets the <see cref="FastbootClient" /> instance of <paramref name="device" /> or creates a new one.
        /// </summary>
        /// <param name="device">The device serial (e.g. <c>tcp:192.168.0.2:5554</c> for a network device).</param>
        /// <returns>
        ///   <see cref="IFastbootClient" /> class, or <see langword="null"/> when <paramref name="device"/> is null or empty.
        /// </returns>
        public static IFastbootClient? Instance(string device)
        {
            if (string.IsNullOrEmpty(device))
                return null;

            lock (syncInstance)
            {
                return _instances.GetOrAdd(device, d => new FastbootClient(d, DeviceState.Unknown));
            }
        }

        /// <summary>
        /// Hands the state of <paramref name="device" /> on to its <see cref="FastbootClient" />, if there is one.
        /// </summary>
        internal static void Update(IDeviceInfo? device)
        {
            if (device?.Serial != null && device.Mode == DeviceMode.Fastboot && _instances.TryGetValue(device.Serial, out var client))
                client.State = device.State;
        }

        #endregion Methods
    }
}
