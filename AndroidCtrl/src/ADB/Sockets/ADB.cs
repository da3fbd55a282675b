using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using static AndroidCtrl.Internal.DeviceStateExtensions;

namespace AndroidCtrl.ADB.Sockets
{
    public static class ADB
    {
        private static string _rsaPath;
        private static ADBClient _selectedInstance;
        private static Monitor _monitor;

        #region Events
        private static event DeviceRemovedEventHandler _removed;
        public static event DeviceRemovedEventHandler Removed
        {
            add { _removed += value; }
            remove { if (_removed != null) _removed -= value; }
        }

        private static event DeviceSelectedEventHandler _selected;
        public static event DeviceSelectedEventHandler Selected
        {
            add { _selected += value; }
            remove { if (_selected != null) _selected -= value; }
        }

        private static event ADBStartedEventHandler _started;
        public static event ADBStartedEventHandler Started
        {
            add { _started += value; }
            remove { if (_started != null) _started -= value; }
        }

        private static event ADBStoppedEventHandler _stopped;
        public static event ADBStoppedEventHandler Stopped
        {
            add { _stopped += value; }
            remove { if (_stopped != null) _stopped -= value; }
        }
        #endregion Events

        #region Public Static Methods
        /// <summary>
        /// Gets the reference to the selected ADBClient instance.
        /// </summary>
        /// <returns>
        /// The reference to the selected ADBClient instance.
        /// Null if no client is selected.
        /// </returns>
        public static IADBClient Instance()
        {
            lock (syncSelect)
            { return _selectedInstance; }
        }

        /// <summary>
        /// Gets the reference to the ADBClient instance matching the given device's serial number.
        /// </summary>
        /// <param name="device">The device's serial number.</param>
        /// <returns>
        /// The reference to the ADBClient instance matching the given device's serial number.
        /// Null if not matching a client.
        /// </returns>
        public static IADBClient Instance([AllowNull] string device)
        {
            lock (syncInstance)
            {
                return !string.IsNullOrEmpty(device)
                           ? (_instances.TryGetValue(device, out ADBClient client)
                                  ? client
                                  : null)
                           : (device == null ? _selectedInstance : null);
            }
        }

        /// <summary>
        /// Gets the reference to the ADBClient instance matching the given device's serial number.
        /// If the instance isn't created and the device's mode is socket, it will try to connect to the device's host.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>
        /// The reference to the ADBClient instance matching the given device's serial number.
        /// Null if not matching a client.
        /// </returns>
        public static IADBClient Instance([AllowNull] IDeviceInfo device)
        {
            lock (syncInstance)
            {
                if (device?.Serial != null)
                {
                    if (_instances.TryGetValue(device.Serial, out ADBClient client))
                    { return client; }

                    if (device.Mode == DeviceMode.Unknown || device.Mode == DeviceMode.ADBSocket)
                    {
                        if (device.Port > 0 && device.IP?.IsValid() == true && Connect(device.IP, device.Port))
                        { return _instances[device.Serial]; }
                    }
                }
                return device == null ? _selectedInstance : null;
            }
        }

        /// <summary>
        /// Removes the specified device from the list of available instances.
        /// </summary>
        /// <param name="device">The device's serial number.</param>
        /// <returns>
        /// True if the instance was removed. Otherwise, false.
        /// </returns>
        public static bool Remove([AllowNull] string device)
        {
            if (!string.IsNullOrEmpty(device) && _instances.TryRemove(device, out ADBClient client))
            {
                client?.Dispose();
                lock (syncSelect)
                {
                    if (_selectedDevice == device)
                    {
                        _selectedDevice = null;
                        _selectedInstance = null;
                    }
                }
                _removed?.Invoke(DeviceMode.ADBSocket.GetName(), new DeviceRemovedEventArgs(DeviceMode.ADBSocket, device));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the specified device from the list of available instances.
        /// </summary>
        /// <param name="device">The device to remove.</param>
        /// <returns>
        /// True if the instance was removed. Otherwise, false.
        /// </returns>
        public static bool Remove([AllowNull] IDeviceInfo device) => Remove(device?.Serial);

        /// <summary>
        /// Unselects the current device.
        /// </summary>
        public static void Select()
        {
            lock (syncSelect)
            {
                _selectedDevice = null;
                _selectedInstance = null;
                _selected?.Invoke(DeviceMode.ADBSocket.GetName(), new DeviceSelectedEventArgs(DeviceMode.ADBSocket, string.Empty));
            }
        }

        /// <summary>
        /// Selects the specified device.
        /// </summary>
        /// <param name="device">The device to select.</param>
        public static void Select([AllowNull] IDeviceInfo device)
        {
            lock (syncSelect)
            {
                if (device == null || device.Serial != _selectedDevice)
                {
                    _selectedDevice = !string.IsNullOrEmpty(device?.Serial) ? device.Serial : null;
                    if (_selectedDevice == null)
                    { _selectedInstance = null; }
                    else if (_instances.TryGetValue(_selectedDevice, out _selectedInstance))
                    { Update(device); }
                    _selected?.Invoke(DeviceMode.ADBSocket.GetName(), new DeviceSelectedEventArgs(DeviceMode.ADBSocket, _selectedDevice ?? string.Empty));
                }
            }
        }

        /// <summary>
        /// Updates the state of the device's client.
        /// </summary>
        /// <param name="device">The device.</param>
        public static void Update([AllowNull] IDeviceInfo device)
        {
            if (device?.Serial is string serial && device.Mode == DeviceMode.ADBSocket && _instances.TryGetValue(serial, out ADBClient client))
            {
                if (!device.State.IsADB())
                { client.SetOffline(forceScan: true); }
                else
                { client.LastState = device.State; }
            }
        }
        #endregion Public Static Methods

        #region Public Static Properties
        public static IEnumerable<string> Features => ADBSocket.SupportedFeatures;

        public static bool IsStarted => true;

        public static IMonitor Monitor
        {
            get
            {
                lock (syncMonitor)
                { return _monitor ?? (_monitor = new Monitor()); }
            }
        }

        public static string PATH_RSA
        {
            get
            {
                lock (syncRsaPath)
                { return _rsaPath ?? (_rsaPath = Path.Combine(Helper.BasePath, "AndroidCtrl_RSA.xml")); }
            }

            set
            {
                lock (syncRsaPath)
                { _rsaPath = value; }
            }
        }

        public static Version Version => Assembly.GetExecutingAssembly().GetName().Version;
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Connects to the specified device's host.
        /// </summary>
        /// <param name="host">The device host.</param>
        /// <param name="port">The port of the host.</param>
        /// <returns>
        /// True if the connection was established. Otherwise, false.
        /// </returns>
        public static bool Connect(string host, int port = 5555) => Connect(Helper.TryGetIPAddress(host), port);

        /// <summary>
        /// Connects to the specified IP address.
        /// </summary>
        /// <param name="ip">The IP address.</param>
        /// <param name="port">The port of the IP address.</param>
        /// <returns>
        /// True if the connection was established. Otherwise, false.
        /// </returns>
        public static bool Connect([AllowNull] IPAddress ip, int port = 5555)
        {
            if (ip == null || !ip.IsValid())
            { throw ExFactory.ArgumentNullOrEmpty(nameof(ip), typeof(string)); }
            else if (port < 1 || port > 65535)
            { throw ExFactory.ArgumentOutOfRange(nameof(port), port, "1 - 65535"); }

            lock (syncDisConnect)
            {
                if (_instances.TryGetValue(FormattableString.Invariant($"{ip}:{port}"), out ADBClient client))
                {
                    if (!client.ADBSocket.Connected)
                    {
                        try
                        {
                            if (client.ADBSocket.Connect())
                            {
                                client.LastState = client.ADBSocket.Device.State;
                                Monitor.ForceScan();
                                return true;
                            }
                        }
                        catch (System.Net.Sockets.SocketException)
                        { }
                        return false;
                    }
                    return true;
                }
                else
                {
                    ADBSocket socket = null;
                    try
                    {
                        if ((socket = new ADBSocket(ip, port)).Connect())
                        {
                            _instances.AddOrUpdate(socket.Device.Serial, new ADBClient(socket), (k, v) => v);
                            Monitor.ForceScan();
                            socket = null;
                            return true;
                        }
                        return false;
                    }
                    catch (FormatException)
                    { }
                    catch (System.Net.Sockets.SocketException)
                    { }
                    finally
                    { socket?.Dispose(); }
                    return false;
                }
            }
        }

        /// <summary>
        /// Connects to the specified device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>
        /// True if the connection was established. Otherwise, false.
        /// </returns>
        public static bool Connect(IDeviceInfo device)
        {
            if (device == null)
            { throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo)); }
            return device.IP?.IsValid() == true
                       ? Connect(device.IP, device.Port > 0 ? device.Port : 5555)
                       : false;
        }

        /// <summary>
        /// Gets the devices currently available.
        /// </summary>
        /// <returns>The devices currently available.</returns>
        public static IEnumerable<IDeviceInfo> Devices()
        {
            foreach (KeyValuePair<string, ADBClient> instance in _instances)
            {
                if (instance.Value.LastState == DeviceState.Offline || instance.Value.ADBSocket.Device == null)
                { continue; }

                yield return instance.Value.ADBSocket.Device;
            }
        }

        /// <summary>
        /// Disconnects from all devices hosts.
        /// </summary>
        /// <returns>
        /// True if disconnected from a device host. Otherwise, false.
        /// </returns>
        public static bool Disconnect() => Disconnect(IPAddress.None, 5555);

        /// <summary>
        /// Disconnects from the specified host.
        /// </summary>
        /// <param name="host">The host to disconnect.</param>
        /// <param name="port">The host's port.</param>
        /// <returns>
        /// True if disconnected from the host. Otherwise, false.
        /// </returns>
        public static bool Disconnect(string host, int port = 5555) => Disconnect(Helper.TryGetIPAddress(host), port);

        /// <summary>
        /// Disconnects from the specified device host.
        /// </summary>
        /// <param name="ip">The IP address.</param>
        /// <param name="port">The host's port.</param>
        /// <returns>
        /// True if disconnected from the device host. Otherwise, false.
        /// </returns>
        public static bool Disconnect([AllowNull] IPAddress ip, int port = 5555)
        {
            if (ip == null)
            { throw ExFactory.ArgumentNullOrEmpty(nameof(ip), typeof(IPAddress)); }

            if (port < 1 || port > 65535)
            { throw ExFactory.ArgumentOutOfRange(nameof(port), port, "1 - 65535"); }

            lock (syncDisConnect)
            {
                if (ip == null || !ip.IsValid())
                {
                    foreach (KeyValuePair<string, ADBClient> instance in _instances)
                    { instance.Value?.SetOffline(false); }
                    Monitor.ForceScan();
                    return true;
                }

                if (_instances.TryGetValue(FormattableString.Invariant($"{ip}:{port}"), out ADBClient client) && client.ADBSocket != null)
                {
                    client.SetOffline(true);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Disconnects from the specified device client.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>
        /// True if disconnected from the device client. Otherwise, false.
        /// </returns>
        public static bool Disconnect(IDeviceInfo device)
        {
            if (device == null)
            { throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo)); }

            return device.IP?.IsValid() == true
                       ? Disconnect(device.IP, device.Port > 0 ? device.Port : 5555)
                       : false;
        }

        /// <summary>
        /// Destroys all ADB clients.
        /// </summary>
        public static void Destroy()
        {
            Select();
            foreach (KeyValuePair<string, ADBClient> instance in _instances)
            {
                instance.Value?.Dispose();
                _removed?.Invoke(DeviceMode.ADBSocket.GetName(), new DeviceRemovedEventArgs(DeviceMode.ADBSocket, instance.Value.ID));
            }

            _instances.Clear();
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
        /// Opens the manufacturer's website in the default browser.
        /// </summary>
        public static void Manufacturer() => ProcessModels.General.OpenInBrowser("http://toolvendor.example");

        /// <summary>
        /// Starts the ADB service.
        /// </summary>
        public static IEnumerable<string> Start()
        {
            _started?.Invoke(DeviceMode.ADBSocket.GetName(), EventArgs.Empty);
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Stops the ADB service.
        /// </summary>
        public static void Stop()
        {
            Disconnect();
            _stopped?.Invoke(DeviceMode.ADBSocket.GetName(), EventArgs.Empty);
        }

        private static string _selectedDevice = string.Empty;
        private static readonly ConcurrentDictionary<string, ADBClient> _instances = new ConcurrentDictionary<string, ADBClient>();
        private static readonly object syncDisConnect = new object();
        private static readonly object syncInstance = new object();
        private static readonly object syncMonitor = new object();
        private static readonly object syncRsaPath = new object();
        private static readonly object syncSelect = new object();
        #endregion Public Static Methods
    }
}
