using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using static AndroidCtrl.ProcessModels.General;
using static AndroidCtrl.Tools.ToolBox;
// ReSharper disable UnusedMember.Global

namespace AndroidCtrl.ADB.Binary
{
    /// <summary>
    /// The main <see cref="ADB" /> class.
    /// </summary>
    public static class ADB
    {
        private static int _serverPort = 5037;
        private static string _selectedDevice = string.Empty;
        private static IPAddress _serverIP = IPAddress.Loopback;
        private const int BASE_TIMEOUT = 30000;
        private static readonly string _defaultFilename = "adb" + (PlatformDetector.IsWin32 ? ".exe" : string.Empty);
        private static readonly ConcurrentDictionary<string, ADBClient> _instances = new ConcurrentDictionary<string, ADBClient>();
        private static string _path;
        private static string[] _features;
        private static ADBClient _selectedInstance;
        private static Monitor _monitor;
        private static readonly object syncFeatures = new object();
        private static readonly object syncInstance = new object();
        private static readonly object syncMonitor = new object();
        private static readonly object syncPath = new object();
        private static readonly object syncSelect = new object();
        private static readonly object syncServerIP = new object();
        private static readonly object syncServerPort = new object();
        /// <summary>
        /// Occurs when a device was removed.
        /// </summary>
        public static event DeviceRemovedEventHandler Removed
        {
            add { _removed += value; }
            remove
            {
                if (_removed != null)
                    // ReSharper disable once DelegateSubtraction
                    _removed -= value;
            }
        }
        private static event DeviceRemovedEventHandler _removed;

        /// <summary>
        /// Occurs when a device is selected.
        /// </summary>
        public static event DeviceSelectedEventHandler Selected
        {
            add { _selected += value; }
            remove
            {
                if (_selected != null)
                    // ReSharper disable once DelegateSubtraction
                    _selected -= value;
            }
        }
        private static event DeviceSelectedEventHandler _selected;

        /// <summary>
        /// Occurs when the ADB server was started.
        /// </summary>
        public static event ADBStartedEventHandler Started
        {
            add { _started += value; }
            remove
            {
                if (_started != null)
                    // ReSharper disable once DelegateSubtraction
                    _started -= value;
            }
        }
        private static event ADBStartedEventHandler _started;

        /// <summary>
        /// Occurs when the ADB server was stopped.
        /// </summary>
        public static event ADBStoppedEventHandler Stopped
        {
            add { _stopped += value; }
            remove
            {
                if (_stopped != null)
                    // ReSharper disable once DelegateSubtraction
                    _stopped -= value;
            }
        }
        private static event ADBStoppedEventHandler _stopped;

        /// <summary>
        /// Gets the currently selected <see cref="ADBClient"/> instance, or <see langword="null" /> when no device is selected.
        /// </summary>
        /// <returns>
        ///   <see cref="IADBClient" /> class.
        /// </returns>
        public static IADBClient Instance()
        {
            lock (syncSelect) { return _selectedInstance; }
        }

        /// <summary>
        /// Gets the specified <see cref="ADBClient" /> instance using <paramref name="device" /> as serial
        /// or creates a new one if it wasn't registered yet.
        /// </summary>
        /// <param name="device">The device serial.</param>
        /// <returns>
        ///   <see cref="IADBClient" /> class, the selected instance when <paramref name="device"/> is <see langword="null"/>,
        ///   or <see langword="null"/> when <paramref name="device"/> is an empty string (<see cref="string.Empty"/>).
        /// </returns>
        public static IADBClient Instance(string device)
        {
            lock (syncInstance)
            {
                if (string.IsNullOrEmpty(device))
                    return device == null ? _selectedInstance : null;

                return _instances.TryGetValue(device, out var client) ? client :
                    _instances.AddOrUpdate(device, new ADBClient(device, DeviceState.Unknown),
                        (k, v) => v);
            }
        }

        /// <summary>
        /// Gets the specified <see cref="ADBClient" /> instance using <paramref name="device" />'S serial
        /// or creates a new one if it wasn't registered yet.
        /// </summary>
        /// <param name="device">The <see cref="IDeviceInfo" /> instance.</param>
        /// <returns>
        ///   <see cref="IADBClient" /> class, the selected instance when <paramref name="device" /> is <see langword="null" />,
        ///   or <see langword="null"/> when <paramref name="device"/>'s serial is <see langword="null" />.
        /// </returns>
        public static IADBClient Instance(IDeviceInfo device)
        {
            lock (syncInstance)
            {
                if (device == null || device.Serial == null)
                    return device == null ? _selectedInstance : null;

                return _instances.TryGetValue(device.Serial, out var client) ? client :
                    _instances.AddOrUpdate(device.Serial, new ADBClient(device.Serial,
                            device.Mode == DeviceMode.ADB ? device.State : DeviceState.Unknown),
                        (_, v) => v);
            }
        }

        /// <summary>
        /// Removes the single <see cref="ADBClient" /> identified by <paramref name="device" />.
        /// </summary>
        /// <param name="device">The <see cref="IDeviceInfo" /> instance.</param>
        /// <returns>
        ///   <see langword="true" /> when successful, otherwise <see langword="false" />.
        /// </returns>
        public static bool Remove(IDeviceInfo device)
        {
            return Remove(device?.Serial);
        }

        /// <summary>
        /// Removes the single <see cref="ADBClient" /> identified by <paramref name="device" />.
        /// </summary>
        /// <param name="device">The device serial.</param>
        /// <returns>
        ///   <see langword="true" /> when successful, otherwise <see langword="false" />.
        /// </returns>
        public static bool Remove(string device)
        {
            if (string.IsNullOrEmpty(device))
                return false;

            ADBClient remove;
            lock (syncInstance)
            {
                if (!_instances.TryRemove(device, out remove))
                    return false;
            }

            // set to offline silently to interrupt any ADB shell commands
            remove.SetOffline(false);

            lock (syncSelect)
            {
                if (_selectedDevice == device)
                {
                    _selectedDevice = null;
                    _selectedInstance = null;
                }
            }

            _removed?.Invoke(DeviceMode.ADB.GetName(), new DeviceRemovedEventArgs(DeviceMode.ADB, device));
            return true;
        }

        /// <summary>
        /// Deselects the currently selected device. Leaving it with the value <see langword="null"/><br/>
        /// Calling this method or setting the serial to <see langword="null" /> will trigger the
        /// <see cref="Selected" /> event handler.
        /// </summary>
        public static void Select()
        {
            lock (syncSelect)
            {
                _selectedDevice = null;
                _selectedInstance = null;
                _selected?.Invoke(DeviceMode.ADB.GetName(), new DeviceSelectedEventArgs(DeviceMode.ADB, string.Empty));
            }
        }

        /// <summary>
        /// Selects <paramref name="device" /> and raises the <see cref="Selected" /> event.
        /// </summary>
        /// <param name="device">The <see cref="IDeviceInfo"/> instance.</param>
        public static void Select(IDeviceInfo device)
        {
            lock (syncSelect)
            {
                // No change:
                if (device != null && device.Serial == _selectedDevice)
                    return;

                _selectedDevice =
                    string.IsNullOrEmpty(device?.Serial) ? null : device.Serial;

                if (_selectedDevice == null)
                    _selectedInstance = null;
                else
                {
                    if (!_instances.TryGetValue(_selectedDevice, out _selectedInstance))
                    {
                        _selectedInstance = _instances.AddOrUpdate(_selectedDevice, new ADBClient(_selectedDevice, DeviceState.Unknown),
                            (_, v) => v);

                        Update(device);
                    }
                }

                _selected?.Invoke(DeviceMode.ADB.GetName(),
                        new DeviceSelectedEventArgs(DeviceMode.ADB, _selectedDevice ?? string.Empty));
            }
        }

        public static void Update(IDeviceInfo device)
        {
            if (device == null ||
                device.Serial == null ||
                device.Mode != DeviceMode.ADB)
                return;

            ADBClient instance;
            lock (syncInstance)
            {
                if (!_instances.TryGetValue(device.Serial, out instance))
                    return;
            }

            if (device.State.IsADB())
            {
                instance.LastState = device.State;
                return;
            }
            
            instance.SetOffline(false);
        }

        /// <summary>
        /// Gets the available features if the ADB server is <see cref="IsStarted" />.
        /// </summary>
        /// <returns>
        ///   <see cref="IEnumerable{String}" /> class.
        /// </returns>
        public static IEnumerable<string> Features
        {
            get
            {
                lock (syncFeatures)
                {
                    if (IsStarted && _features == null)
                    {
                        using (var channel = new Channel(null, BASE_TIMEOUT))
                        {
                            if (channel.Open(ChannelMode.Host, "host-features"))
                                _features = channel.ReadText()?.Split(',');
                        }
                    }

                    return _features ?? Enumerable.Empty<string>();
                }
            }
        }

        /// <summary>
        /// Gets whether the owner process of the ADB server is this class
        /// or another one.
        /// </summary>
        /// <value>
        ///   <see langword="true" /> if this process owns the server;
        ///   <see langword="false" /> otherwise.
        /// </value>
        public static bool IsProcessOwner { get; private set; }

        /// <summary>
        /// Gets whether the ADB server is started.
        /// </summary>
        /// <value>
        ///   <see langword="true" /> if this instance is started;
        ///   <see langword="false" /> otherwise.
        /// </value>
        public static bool IsStarted
        {
            get
            {
                return Monitor.IsStarted ||
                       File.Exists(PATH_BINARY) && (!ServerIP.IsLoopback() || ProcessAlive("adb"));
            }
        }

        /// <summary>
        /// Gets the <see cref="IMonitor" /> instance that monitors the ADB server.
        /// </summary>
        /// <returns>
        ///   <see cref="Monitor" />
        /// </returns>
        public static IMonitor Monitor
        {
            get
            {
                lock (syncMonitor) { return _monitor ??= new Monitor(); }
            }
        }

        /// <summary>
        /// Gets or sets the local full path to the ADB command line binary (.exe on Windows).
        /// </summary>
        /// <value>
        ///   ADB command line binary path.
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

        /// <summary>
        /// Gets or sets the IP adress of the server.
        /// </summary>
        /// <value>
        ///   IP address of the server.
        /// </value>
        /// <exception cref="System.ArgumentException">ServerIP</exception>
        public static IPAddress ServerIP
        {
            get
            {
                lock (syncServerIP) { return _serverIP; }
            }
            set
            {
                if (value == null || !value.IsValid() && !value.IsLoopback())
                    throw ExFactory.Argument(nameof(ServerIP), $"The provided {typeof(IPAddress)} is invalid.");

                lock (syncServerIP) { _serverIP = value; }
            }
        }

        /// <summary>
        /// Gets or sets the port of the ADB server (1 - 65535).
        /// </summary>
        /// <value>
        ///   ADB server port.
        /// </value>
        /// <exception cref="System.ArgumentOutOfRangeException">ServerPort</exception>
        public static int ServerPort
        {
            get
            {
                lock (syncServerPort) { return _serverPort; }
            }
            set
            {
                if (value < 1 || value > 65535)
                    throw ExFactory.ArgumentOutOfRange(nameof(ServerPort), value, "1 - 65535");

                lock (syncServerPort) { _serverPort = value; }
            }
        }

        /// <summary>
        /// Gets the ADB client semantic version.
        /// </summary>
        /// <value>
        ///   <see cref="Version" /> class.
        /// </value>
        public static Version Version
        {
            get
            {
                var args = File.Exists(PATH_BINARY)
                    ? ExecuteBGv2(PATH_BINARY, "version", CancellationToken.None, -1).FirstOrDefault()?.Split(' ')
                    : null;

                return args is { Length: >= 5 } ? Helper.ParseVersion(args[4]) : new Version();
            }
        }

        /// <summary>
        /// Connects to a device through the specified IP address using the specified port.
        /// </summary>
        /// <param name="host">IP address of the device.</param>
        /// <param name="port">The port (1 - 65535) [default is 5555].</param>
        /// <returns>
        /// <see langword="true" /> when successful, <see langword="false" /> otherwise.
        /// </returns>
        public static bool Connect(string host, int port = 5555)
        {
            var ip = Helper.TryGetIPAddress(host);
            return Connect(ip, port);
        }

        /// <summary>
        /// Connects to a device through the specified IP address using the specified port.
        /// </summary>
        /// <param name="ip">IP address of the device.</param>
        /// <param name="port">The port (1 - 65535).
        /// <para></para> Default is 5555.</param>
        /// <returns>
        ///   <see langword="true" /> when successful, otherwise <see langword="false" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">ip</exception>
        /// <exception cref="ArgumentOutOfRangeException">port</exception>
        public static bool Connect(IPAddress ip, int port = 5555)
        {
            if (ip == null || !ip.IsValid())
                throw ExFactory.ArgumentNullOrEmpty(nameof(ip), typeof(IPAddress));
            if (port < 1 || port > 65535)
                throw ExFactory.ArgumentOutOfRange(nameof(port), port, "1 - 65535");
            if (!IsStarted)
                return false;

            using var channel = new Channel(null, BASE_TIMEOUT);
            if (!channel.Open(ChannelMode.Host, FormattableString.Invariant($"connect:{ip}:{port}")))
                return false;

            var response = channel.ReadText();
            if (string.IsNullOrEmpty(response) ||
                !response.StartsWith("connected to", StringComparison.OrdinalIgnoreCase) &&
                !response.StartsWith("already connected", StringComparison.OrdinalIgnoreCase))
                return false;

            Monitor.ForceScan();
            return true;
        }

        /// <summary>
        /// Connects to a device through the specified <see cref="IDeviceInfo"/> using <see cref="IDeviceInfo.Port" />
        /// and <see cref="IDeviceInfo.IP" /> address.
        /// </summary>
        /// <param name="device"><see cref="IDeviceInfo" /> instance.</param>
        /// <returns>
        ///   <see langword="true" /> when successful, otherwise <see langword="false" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">device</exception>
        public static bool Connect(IDeviceInfo device)
        {
            if (device == null)
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));

            return device.IP?.IsValid() == true && Connect(device.IP, device.Port > 0 ? device.Port : 5555);
        }

        /// <summary>
        /// Gets a collection of connected devices.
        /// </summary>
        /// <returns>
        ///   <see cref="IEnumerable{IDeviceInfo}" /> class.
        /// </returns>
        public static IEnumerable<IDeviceInfo> Devices()
        {
            if (!IsStarted)
                yield break;

            IDeviceInfo device = null;
            using (var channel = new Channel(null, BASE_TIMEOUT))
            {
                if (!channel.Open(ChannelMode.Host, "devices-l"))
                    yield break;

                var response = channel.ReadText()?.Split(Helper.SPLIT_CRLF, StringSplitOptions.RemoveEmptyEntries);
                if (response == null)
                    yield break;

                for (var i = 0; i < response.Length; i++)
                {
                    var groups = Regex.Match(response[i],
                        @"^(?<SERIAL>((?<IP>.*?):(?<PORT>[0-9]{1,5})|.*?))\s{1,}(?<STATE>[a-zA-Z]{1,})(\s{1,}product:\s{0,}(?<PRODUCT>.*?))?(\s{1,}model:\s{0,}(?<MODEL>.*?))?(\s{1,}device:\s{0,}(?<DEVICE>.*?))?(\s{1,}transport_id:\s{0,}(?<TRANSPORT_ID>.*?))?$",
                        RegexOptions.IgnoreCase).Groups;

                    if (string.IsNullOrEmpty(groups["SERIAL"].Value) ||
                        string.IsNullOrEmpty(groups["STATE"].Value))
                        continue;

                    if (!int.TryParse(groups["TRANSPORT_ID"].Value, out var transport))
                        transport = -1;

                    if (!string.IsNullOrEmpty(groups["IP"].Value) &&
                        IPAddress.TryParse(groups["IP"].Value, out var ip) &&
                        int.TryParse(groups["PORT"].Value, out var port))
                    {
                        device = new DeviceInfo(DeviceMode.ADB, groups["SERIAL"].Value,
                            Enum.TryParse<DeviceState>(groups["STATE"].Value, true, out var state)
                                ? state
                                : DeviceState.Unknown,
                            groups["PRODUCT"].Value, groups["MODEL"].Value, groups["DEVICE"].Value, transport, ip, port);

                        yield return device;
                    }
                    else
                    {
                        device = new DeviceInfo(DeviceMode.ADB, groups["SERIAL"].Value,
                            Enum.TryParse<DeviceState>(groups["STATE"].Value, true, out var state)
                                ? state
                                : DeviceState.Unknown,
                            groups["PRODUCT"].Value, groups["MODEL"].Value, groups["DEVICE"].Value, transport,
                            null, -1);

                        yield return device;
                    }
                }
            }
        }


        /// <summary>
        /// Disconnects all connected devices.
        /// </summary>
        /// <returns><see langword="true" /> when successful, otherwise <see langword="false" />.</returns>
        public static bool Disconnect()
        {
            return Disconnect(IPAddress.None, 5555);
        }

        /// <summary>
        /// Disconnects a device connected through the specified IP address using the specified port.
        /// </summary>
        /// <param name="host">IP address of the device.</param>
        /// <param name="port">The port (1 - 65535).
        /// <para></para> Default is 5555.</param>
        /// <returns><see langword="true" /> when successful, otherwise <see langword="false" />.</returns>
        public static bool Disconnect(string host, int port = 5555)
        {
            var ip = Helper.TryGetIPAddress(host);
            return Disconnect(ip, port);
        }

        /// <summary>
        /// Disconnects a device connected through the specified IP address using the specified port.
        /// </summary>
        /// <param name="ip">IP address of the device.</param>
        /// <param name="port">The port (1 - 65535).
        /// <para></para> Default is 5555.</param>
        /// <returns><see langword="true" /> when successful, otherwise <see langword="false" />.</returns>
        /// <exception cref="ArgumentNullException">ip</exception>
        /// <exception cref="ArgumentOutOfRangeException">port</exception>
        public static bool Disconnect(IPAddress ip, int port = 5555)
        {
            if (ip == null)
                throw ExFactory.ArgumentNullOrEmpty(nameof(ip), typeof(IPAddress));
            if (port < 1 || port > 65535)
                throw ExFactory.ArgumentOutOfRange(nameof(port), port, "1 - 65535");

            if (!IsStarted)
                return false;

            using var channel = new Channel(null, BASE_TIMEOUT);
            if (!channel.Open(ChannelMode.Host, $"disconnect{(ip.IsValid() ? FormattableString.Invariant($":{ip}:{port}") : ":")}") ||
                channel.ReadText()?.StartsWith("disconnected", StringComparison.OrdinalIgnoreCase) != true)
                return false;

            Monitor.ForceScan();
            return true;
        }

        /// <summary>
        /// Disconnects a connected device through the specified device using <see cref="IDeviceInfo.IP" />
        /// and <see cref="IDeviceInfo.Port" />.
        /// </summary>
        /// <param name="device">The <see cref="IDeviceInfo" /> instance.</param>
        /// <returns><see langword="true" /> when successful, otherwise <see langword="false" />.</returns>
        /// <exception cref="ArgumentNullException">device</exception>
        public static bool Disconnect(IDeviceInfo device)
        {
            if (device == null)
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));

            return device.IP?.IsValid() == true && Disconnect(device.IP, device.Port > 0 ? device.Port : 5555);
        }

        /// <summary>
        /// Destroys this <see cref="ADB" /> instance and cleans up any associated resources.
        /// </summary>
        /// <param name="keepAlive">Keeps the ADB server alive.</param>
        public static void Destroy(bool keepAlive = false)
        {
            Select();  // <-- Deselect any selected device and trigger the event handler.

            foreach (var client in _instances)
            {
                client.Value.SetOffline(false);
                _removed?.Invoke(DeviceMode.ADB.GetName(), new DeviceRemovedEventArgs(DeviceMode.ADB, client.Value.ID));
            }

            _instances.Clear();

            if (!keepAlive && IsProcessOwner)
                Stop();

            lock (syncMonitor)
            {
                if (_monitor != null)
                {
                    _monitor.ForceScan();
                    _monitor.Dispose();
                    _monitor = null;
                }
            }

            _removed = null;
            _selected = null;

            _started = null;
            _stopped = null;
        }

        /// <summary>
        /// Validates the file integrity of Android debug bridge.
        /// </summary>
        /// <returns><see langword="true" /> if the integrity is valid otherwise <see langword="false" />.</returns>
        public static bool IntegrityCheck()
        {
            var info = new FileInfo(PATH_BINARY);
            if (info?.DirectoryName == null || !info.Exists)
                return false;

            if (PlatformDetector.IsWin32 && !File.Exists(Path.Combine(info.DirectoryName, "AdbWinApi.dll")))
                return false;

            if (PlatformDetector.IsWin32 && !File.Exists(Path.Combine(info.DirectoryName, "AdbWinUsbApi.dll")))
                return false;

            return true;
        }

        /// <summary>
        /// Checks if the installed ADB version is valid by issuing <see cref="Start()" />
        /// while the server is running.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> if the version is valid, otherwise <see langword="false" />.
        /// </returns>
        public static bool IntegrityVersionCheck()
        {
            if (!IsStarted)
                return true;

            var result = string.Join(' ', Start()).Trim();
            if (string.IsNullOrEmpty(result))
                return true;

            if (Regex.IsMatch(result, @"adb\s{1,}server\s{1,}(is\s{1,}out\s{1,}of\s{1,}date|version\s{1,}\(.*?\)\s{1,}doesn't\s{1,}match\s{1,}this\s{1,}client\s{1,}\(.*?\))", 
                    RegexOptions.IgnoreCase))
            {
                // adb server version (val1) doesnt match this client (val2); killing...
                // adb server is out of date. killing...
                return false;
            }

            if (Regex.IsMatch(result, @"(\s{0,}failed\s{1,}to\s{1,}start\s{1,}daemon\s{0,}\*|ADB\s{1,}server\s{1,}didn't\s{1,}ACK|error:\s{0,}cannot\s{1,}connect\s{1,}to\s{1,}daemon)",
                       RegexOptions.IgnoreCase))
            {
                // * failed to start daemon *
                // ADB server didn't ACK
                // error: cannot connect to daemon
                return false;
            }

            return true;
        }

        /// <summary>
        /// New public keys will be generated to localKeyPath along with a private key.
        /// <para></para>
        /// Do not share the private key.
        /// </summary>
        /// <param name="localKeyPath">File path to write keys to.</param>
        /// <returns><see langword="true" /> when successful, otherwise <see langword="false" />.</returns>
        /// <exception cref="ArgumentNullException">localKeyPath</exception>
        public static bool Keygen(string localKeyPath)
        {
            if (string.IsNullOrEmpty(localKeyPath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(localKeyPath), typeof(string));

            Exec("keygen " + Quote(localKeyPath, 2), -1);
            return File.Exists(localKeyPath) && File.Exists(localKeyPath + ".pub");
        }

        /// <summary>
        /// Opens the official device manufacturer website in the standard browser.
        /// </summary>
        public static void Manufacturer()
        {
            OpenInBrowser("http://developer.android.com/sdk/");
        }

        /// <summary>
        /// Activates Wi-Fi Pairing for the device running this
        /// command handler. Pairing is achieved by first
        /// obtaining a 6-digit pairing code from the target device.
        /// This code is then sent with the address and port
        /// of the device. The result of the command will tell the
        /// caller if the pairing attempt was successful or not.
        /// </summary>
        /// <param name="host">IP address of the host.</param>
        /// <param name="port">The mDNS service discovery port (port) of the host.</param>
        /// <param name="key">The wireless pairing code displayed on the server host</param>
        /// <returns><see langword="true" /> when successful, otherwise <see langword="false" />.</returns>
        public static bool Pair(string host, int port, string key)
        {
            var ip = Helper.TryGetIPAddress(host);
            return Pair(ip, port, key);
        }

        /// <summary>
        /// Activates Wi-Fi Pairing for the device running this
        /// command handler. Pairing is achieved by first
        /// obtaining a 6-digit pairing code from the target device.
        /// This code is then sent with the address and port
        /// of the device. The result of the command will tell the
        /// caller if the pairing attempt was successful or not.
        /// </summary>
        /// <param name="ip">IP address of the host.</param>
        /// <param name="port">The mDNS service discovery port (port) of the host.</param>
        /// <param name="key">The wireless pairing code displayed on the server host</param>
        /// <returns><see langword="true" /> when successful, otherwise <see langword="false" />.</returns>
        public static bool Pair(IPAddress ip, int port, string key)
        {
            if (!IsStarted)
                return false;

            using var channel = new Channel(null, BASE_TIMEOUT);
            return channel.Open(ChannelMode.Host, FormattableString.Invariant($"pair:{key}:{ip}:{port}")) &&
                   channel.ReadText()?.Trim().StartsWith("Successfully", StringComparison.OrdinalIgnoreCase) == true;
        }

        /// <summary>
        /// Starts the ADB server using the default port.
        /// </summary>
        /// <returns>
        ///   <see cref="IEnumerable{String}" /> class.
        /// </returns>
        public static IEnumerable<string> Start()
        {
            return Start(ServerPort);
        }

        /// <summary>
        /// Starts the ADB server using the specified port.
        /// </summary>
        /// <param name="port">Port ranged from 1 to 65535.</param>
        /// <returns>
        ///   <see cref="IEnumerable{String}" /> class.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">port</exception>
        public static IEnumerable<string> Start(int port)
        {
            if (port < 1 || port > 65535)
                throw ExFactory.ArgumentOutOfRange(nameof(port), port, "1 - 65535");

            var response = ServerIP.IsLoopback()
                ? Exec(FormattableString.Invariant($"-P {port} start-server"), BASE_TIMEOUT).ToArray()
                : Array.Empty<string>();

            if (!response.Any() ||
                !Regex.IsMatch(string.Join(' ', response).Trim(),
                    @"\s{0,}daemon\s{1,}(started\s{1,}successfully|not\s{1,}running.\s{1,}starting\s{1,}it\s{1,}now).*?",
                    RegexOptions.IgnoreCase))
                return response;

            IsProcessOwner = true;
            if (ServerPort != port)
                ServerPort = port;
            
            _started?.Invoke(DeviceMode.ADB.GetName(), EventArgs.Empty);
            return response;
        }

        /// <summary>
        /// Stops the ADB server.
        /// </summary>
        /// <param name="force">Forcefully stops the ADB server.</param>
        public static void Stop(bool force = false)
        {
            if (!IsStarted)
                return;

            Disconnect(); // <-- normally not required, but it seems like forcefully killing adb.exe freezes/stalls all connected devices.

            if (force && ServerIP.IsLoopback())
                ProcessKill("adb");
            else
            {
                using var channel = new Channel(null, BASE_TIMEOUT);
                channel.Open(ChannelMode.Host, "kill");
            }

            lock (syncFeatures)
                _features = null;

            if (ServerIP.IsLoopback())
            {
                // Wait a maximum of 6 seconds until the ADB server is really down.
                for (var i = 6; IsStarted && i > 0; i--)
                    Thread.Sleep(1000);
            }

            IsProcessOwner = false;
            _stopped?.Invoke(DeviceMode.ADB.GetName(), EventArgs.Empty);
            Monitor.ForceScan();
        }

        /// <summary>
        /// Wait-for any device wrapper method.<br/>
        ///
        /// Waits until any device/emulator is visible to adb and is in
        /// the device state.
        ///
        /// Transport: any<br/>
        /// State: device
        /// </summary>
        /// <param name="cancellationToken"></param>
        public static void WaitForAnyDevice(CancellationToken cancellationToken)
        {
            WaitFor(Transport.Any, DeviceState.Device, cancellationToken);
        }

        /// <summary>
        /// Wait-for any device wrapper method.<br/>
        ///
        /// Waits until any device/emulator is visible to adb and is in
        /// the device state.
        ///
        /// Transport: any<br/>
        /// State: device
        /// </summary>
        /// <param name="serial">The device reported by <see cref="Devices()" />.</param>
        /// <param name="cancellationToken"></param>
        public static void WaitForAnyDevice(string serial, CancellationToken cancellationToken)
        {
            WaitFor(serial, Transport.Any, DeviceState.Device, cancellationToken);
        }

        /// <summary>
        /// Waits for the device to get into the device state
        /// determined by 'state'.
        /// </summary>
        /// <param name="transport">The transport.</param>
        /// <param name="state">The state.</param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// Transport can be any of:<para />
        /// . Any<para />
        /// . Usb<para />
        /// . Local<para />
        ///
        /// The state can be any of:<para />
        /// . Bootloader<para />
        /// . Device<para />
        /// . Recovery<para />
        /// . Sideload</remarks>
        public static void WaitFor(Transport transport, DeviceState state, CancellationToken cancellationToken)
        {
            WaitFor(null, transport, state, cancellationToken);
        }

        /// <summary>
        /// Waits for the device to get into the device state
        /// determined by 'state'.
        /// </summary>
        /// <param name="serial">The device reported by <see cref="Devices()" />.</param>
        /// <param name="transport">The transport.</param>
        /// <param name="state">The state.</param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// Transport can be any of:<para />
        /// . Any<para />
        /// . Usb<para />
        /// . Local<para />
        ///
        /// The state can be any of:<para />
        /// . Bootloader<para />
        /// . Device<para />
        /// . Recovery<para />
        /// . Sideload</remarks>
        public static void WaitFor(string serial, Transport transport, DeviceState state, CancellationToken cancellationToken)
        {
            if (state == DeviceState.Unknown)
                throw ExFactory.Argument(nameof(state), $"The {typeof(DeviceState)} can't be {nameof(DeviceState.Unknown)}.");
            if (transport == Transport.None)
                throw ExFactory.Argument(nameof(transport), $"The {typeof(Transport)} can't be {nameof(Transport.None)}.");

            if (!IsStarted)
                return;

            _ = Exec(FormProcessArgs(serial, "wait-for-" + ToolBox.GetEnumString(transport) + "-" + ToolBox.GetEnumString(state)),
                -1, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Executes the specified command arguments.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <param name="timeout">The maximum amount of time to wait (in milliseconds) for any data if no
        /// data is available. Specify -1 to wait indefinitely.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>
        ///   <see cref="IEnumerable{String}" /> class.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">cmd</exception>
        /// <exception cref="System.TimeoutException"></exception>
        private static IEnumerable<string> Exec(string cmd, int timeout = -1, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(cmd))
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return IsStarted || cmd.EndsWith("start-server", StringComparison.Ordinal)
                ? ExecuteBGv2(PATH_BINARY, cmd, cancellationToken, timeout)
                : Enumerable.Empty<string>();
        }
    }
}
