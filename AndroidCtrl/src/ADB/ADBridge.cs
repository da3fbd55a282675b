#nullable disable

namespace AndroidCtrl.ADB
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using AndroidCtrl.ADB.Binary;
    using AndroidCtrl.ADB.Sockets;
    using AndroidCtrl.Fastboot;
    using AndroidCtrl.Internal;

    /// <summary>
    /// Provides a bridge to switch between several ADB implementations.
    /// </summary>
    public sealed class ADBridge : IDisposable
    {
        #region Attributes

        private bool _disposed = false;
        private ADBridgeSwitchedEventHandler? _switched;
        private ADBridgeSwitchingEventHandler? _switching;

        private DeviceRemovedEventHandler? _removed;
        private DeviceSelectedEventHandler? _selected;
        private ADBStartedEventHandler? _started;
        private ADBStoppedEventHandler? _stopped;

        private MonitorAddedEventHandler? _monitorAdded;
        private MonitorChangedEventHandler? _monitorChanged;
        private MonitorRemovedEventHandler? _monitorRemoved;
        private MonitorStartedEventHandler? _monitorStarted;
        private MonitorStoppedEventHandler? _monitorStopped;

        private readonly object syncSwitch = new();
        private readonly object syncSwitched = new();
        private readonly object syncSwitching = new();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ADBridge"/> class.
        /// </summary>
        /// <param name="mode">
        /// The initial <see cref="BridgeMode"/>.
        /// </param>
        /// <exception cref="ArgumentADBridgeModeNoneException">
        /// <paramref name="mode"/> must not be <see cref="BridgeMode.None"/>.
        /// </exception>
        public ADBridge(BridgeMode mode)
        {
            if (mode == BridgeMode.None)
            {
                throw ExFactory.ArgumentADBridgeModeNone(nameof(mode));
            }

            this.BridgeMode = mode;

            this.AssignHandler(mode);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="ADBridge"/>.
        /// </summary>
        public void Dispose()
        {
            if (!this._disposed)
            {
                this._disposed = true;

                lock (this.syncSwitched)
                {
                    this._switched = null;
                }

                lock (this.syncSwitching)
                {
                    this._switching = null;
                }

                this.RemoveHandler(this.BridgeMode);

                this._removed = null;
                this._selected = null;
                this._started = null;
                this._stopped = null;

                this._monitorAdded = null;
                this._monitorChanged = null;
                this._monitorRemoved = null;
                this._monitorStarted = null;
                this._monitorStopped = null;

                GC.SuppressFinalize(this);
            }
        }

        #region ADBridge-only members

        /// <summary>
        /// Creates a new <see cref="ADBridge"/> with a <see cref="BridgeMode"/>
        /// depending on the type of the given <paramref name="client"/>.
        /// </summary>
        /// <param name="client">
        /// The <see cref="IADBClient"/> whose <see cref="BridgeMode"/>
        /// shall be used for the new <see cref="ADBridge"/>.
        /// </param>
        /// <returns>
        /// The newly created <see cref="ADBridge"/> if the type of the given <paramref name="client"/>
        /// has a matching <see cref="BridgeMode"/>; otherwise <see langword="null"/>.
        /// </returns>
        public static ADBridge? CreateFrom(IADBClient client)
        {
            if (client is Binary.ADBClient)
            {
                return new ADBridge(BridgeMode.Binary);
            }

            if (client is Sockets.ADBClient)
            {
                return new ADBridge(BridgeMode.Socket);
            }

            return null;
        }

        /// <summary>
        /// Creates a new <see cref="ADBridge"/> with a <see cref="BridgeMode"/>
        /// depending on the <see cref="DeviceMode"/> of the given <paramref name="device"/>.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDeviceInfo"/> whose <see cref="BridgeMode"/>
        /// shall be used for the new <see cref="ADBridge"/>.
        /// </param>
        /// <returns>
        /// The newly created <see cref="ADBridge"/> if the <see cref="DeviceMode"/> of the given <paramref name="device"/>
        /// has a matching <see cref="BridgeMode"/>; otherwise <see langword="null"/>.
        /// </returns>
        public static ADBridge? CreateFrom(IDeviceInfo device)
        {
            return device?.Mode switch
            {
                DeviceMode.ADB => new ADBridge(BridgeMode.Binary),
                DeviceMode.ADBSocket => new ADBridge(BridgeMode.Socket),
                _ => null,
            };
        }

        /// <summary>
        /// Creates a new <see cref="ADBridge"/> with a <see cref="BridgeMode"/>
        /// depending on the <see cref="DeviceMode"/> of the given <paramref name="device"/>.
        /// If no matching <see cref="BridgeMode"/> is found, the <paramref name="fallback"/>
        /// <see cref="BridgeMode"/> will be used.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDeviceInfo"/> whose <see cref="BridgeMode"/>
        /// shall be used for the new <see cref="ADBridge"/>.
        /// </param>
        /// <param name="fallback">
        /// A <see cref="BridgeMode"/> to fall back to if no <see cref="BridgeMode"/>
        /// could be found for the given <paramref name="device"/>.
        /// </param>
        /// <returns>
        /// The newly created <see cref="ADBridge"/>.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="fallback"/> must not be <see cref="BridgeMode.None"/>.
        /// </exception>
        public static ADBridge CreateFrom(IDeviceInfo device, BridgeMode fallback)
        {
            if (fallback == BridgeMode.None)
            {
                throw ExFactory.Argument(
                    nameof(fallback),
                    $"The provided {BridgeMode.None} is no valid fallback value.");
            }

            return CreateFrom(device) ?? new ADBridge(fallback);
        }

        /// <summary>
        /// Finds a (devices) <see cref="IDeviceInfo"/> by its <see cref="IDeviceInfo.Serial"/>.
        /// </summary>
        /// <param name="deviceID">
        /// A <see cref="IDeviceInfo.Serial"/>.
        /// </param>
        /// <returns>
        /// The first (devices) <see cref="IDeviceInfo"/> within the global <see cref="Binary.ADB"/>,
        /// <see cref="Sockets.ADB"/>, or <see cref="AndroidCtrl.Fastboot.Fastboot"/>
        /// object, whose <see cref="IDeviceInfo.Serial"/> matches the given <paramref name="deviceID"/>
        /// or <see langword="null"/>, if no such device was found.
        /// </returns>
        public static IDeviceInfo? FindDevice(string deviceID)
        {
            if (!string.IsNullOrEmpty(deviceID))
            {
                foreach (var device in Binary.ADB.Devices())
                {
                    if (device.Serial == deviceID)
                    {
                        return device;
                    }
                }

                foreach (var device in Sockets.ADB.Devices())
                {
                    if (device.Serial == deviceID)
                    {
                        return device;
                    }
                }

                foreach (var device in Fastboot.Devices())
                {
                    if (device.Serial == deviceID)
                    {
                        return device;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a <see cref="BridgeMode"/> by the type of the given <paramref name="client"/>.
        /// </summary>
        /// <param name="client">
        /// An <see cref="IADBClient"/> of which to get the type.
        /// </param>
        /// <returns>
        /// A <see cref="BridgeMode"/> representing the type of the given <paramref name="client"/>
        /// or <see cref="BridgeMode.None"/>, if the type does not match to a <see cref="BridgeMode"/>.
        /// </returns>
        public static BridgeMode GetBridgeModeOf(IADBClient client)
        {
            if (client is Binary.ADBClient)
            {
                return BridgeMode.Binary;
            }

            if (client is Sockets.ADBClient)
            {
                return BridgeMode.Socket;
            }

            return BridgeMode.None;
        }

        /// <summary>
        /// Gets a <see cref="BridgeMode"/> by the <see cref="DeviceMode"/>
        /// of the given <paramref name="device"/>.
        /// </summary>
        /// <param name="device">
        /// An <see cref="IDeviceInfo"/> of which to get the <see cref="DeviceMode"/>.
        /// </param>
        /// <returns>
        /// A <see cref="BridgeMode"/> representing the <see cref="DeviceMode"/>
        /// of the given <paramref name="device"/> or <see cref="BridgeMode.None"/>,
        /// if the <see cref="DeviceMode"/> does not match to a <see cref="BridgeMode"/>.
        /// </returns>
        public static BridgeMode GetBridgeModeOf(IDeviceInfo device)
        {
            return device?.Mode switch
            {
                DeviceMode.ADB => BridgeMode.Binary,
                DeviceMode.ADBSocket => BridgeMode.Socket,
                _ => BridgeMode.None,
            };
        }

        /// <summary>
        /// Gets the current <see cref="BridgeMode"/> of this <see cref="ADBridge"/>.
        /// </summary>
        public BridgeMode BridgeMode { get; private set; }

        /// <summary>
        /// Switches the current <see cref="BridgeMode"/> with one matching the given <paramref name="client"/>.
        /// </summary>
        /// <param name="client">
        /// An <see cref="IADBClient"/> representing the new <see cref="BridgeMode"/>.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the switch was successful;
        /// <see langword="false"/>, if the <paramref name="client"/> did not
        /// represent a valid <see cref="BridgeMode"/> or already matched the current.
        /// </returns>
        public bool Switch(IADBClient client)
        {
            if (client is Binary.ADBClient)
            {
                return this.Switch(BridgeMode.Binary);
            }

            if (client is Sockets.ADBClient)
            {
                return this.Switch(BridgeMode.Socket);
            }

            return false;
        }

        /// <summary>
        /// Switches the current <see cref="BridgeMode"/> with one matching the given <paramref name="device"/>.
        /// </summary>
        /// <param name="device">
        /// An <see cref="IDeviceInfo"/> representing the new <see cref="BridgeMode"/>.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the switch was successful;
        /// <see langword="false"/>, if the <paramref name="device"/> did not
        /// represent a valid <see cref="BridgeMode"/> or already matched the current.
        /// </returns>
        public bool Switch(IDeviceInfo device)
        {
            return device != null && device.Mode switch
            {
                DeviceMode.ADB => this.Switch(BridgeMode.Binary),
                DeviceMode.ADBSocket => this.Switch(BridgeMode.Socket),
                _ => false,
            };
        }

        /// <summary>
        /// Switches the current <see cref="BridgeMode"/> with the given <paramref name="newMode"/>.
        /// </summary>
        /// <param name="newMode">
        /// An <see cref="BridgeMode"/> to switch to.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the switch was successful;
        /// <see langword="false"/>, if the <paramref name="newMode"/> is
        /// <see cref="BridgeMode.None"/> or it already matches the current <see cref="BridgeMode"/>.
        /// </returns>
        public bool Switch(BridgeMode newMode)
        {
            lock (this.syncSwitch)
            {
                if (newMode != BridgeMode.None && newMode != this.BridgeMode)
                {
                    var oldMode = this.BridgeMode;
                    ADBridgeSwitchingEventHandler? prepare;

                    lock (this.syncSwitching)
                    {
                        prepare = this._switching;
                        prepare?.Invoke(this, new ADBridgeSwitchingEventArgs(this, oldMode, newMode));
                    }

                    this.RemoveHandler(oldMode);

                    this.BridgeMode = newMode;

                    this.AssignHandler(newMode);

                    ADBridgeSwitchedEventHandler? finish;

                    lock (this.syncSwitched)
                    {
                        finish = this._switched;
                        finish?.Invoke(this, new ADBridgeSwitchedEventArgs(this, oldMode, newMode));
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Occurs, when switched to a now <see cref="BridgeMode"/>.
        /// </summary>
        public event ADBridgeSwitchedEventHandler? Switched
        {
            add
            {
                lock (this.syncSwitched)
                {
                    this._switched += value;
                }
            }

            remove
            {
                lock (this.syncSwitched)
                {
                    if (this._switched != null)
                    {
                        this._switched -= value;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs, when about to switch to a now <see cref="BridgeMode"/>.
        /// </summary>
        public event ADBridgeSwitchingEventHandler? Switching
        {
            add
            {
                lock (this.syncSwitching)
                {
                    this._switching += value;
                }
            }

            remove
            {
                lock (this.syncSwitching)
                {
                    if (this._switching != null)
                    {
                        this._switching -= value;
                    }
                }
            }
        }

        #endregion

        #region Wrapper<IADBClient>

        #region IADBClient.Instances

        /// <summary>
        /// Gets the global instance of an <see cref="IADBClient"/> depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IADBClient"/> depending on the current <see cref="BridgeMode"/>.
        /// </returns>
        public IADBClient Instance()
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Instance() : Binary.ADB.Instance();
        }

        /// <summary>
        /// Gets the instance of an <see cref="IADBClient"/> for a specific device,
        /// depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="device">
        /// A device id to get the instance for.
        /// </param>
        /// <returns>
        /// An <see cref="IADBClient"/> depending on the current <see cref="BridgeMode"/>.
        /// </returns>
        public IADBClient Instance(string device)
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Instance(device) : Binary.ADB.Instance(device);
        }

        /// <summary>
        /// Gets the instance of an <see cref="IADBClient"/> for a specific device,
        /// depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="device">
        /// An <see cref="IDeviceInfo"/> to get the instance for.
        /// </param>
        /// <returns>
        /// An <see cref="IADBClient"/> depending on the current <see cref="BridgeMode"/>.
        /// </returns>
        public IADBClient Instance(IDeviceInfo device)
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Instance(device) : Binary.ADB.Instance(device);
        }

        /// <summary>
        /// Removes the instance of an <see cref="IADBClient"/> for a specific device,
        /// depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="device">
        /// A device id to get the instance for.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the instance was removed;
        /// <see langword="false"/>, if no instance was found for the given device id.
        /// </returns>
        public bool Remove(string device)
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Remove(device) : Binary.ADB.Remove(device);
        }

        /// <summary>
        /// Removes the instance of an <see cref="IADBClient"/> for a specific device,
        /// depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="device">
        /// An <see cref="IDeviceInfo"/> to get the instance for.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the instance was removed;
        /// <see langword="false"/>, if no instance was found for the given device.
        /// </returns>
        public bool Remove(IDeviceInfo device)
        {
            return this.Remove(device?.Serial);
        }

        /// <summary>
        /// Sets the first <see cref="IDeviceInfo"/> of <see cref="Devices"/>
        /// to <see cref="Selected"/>, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        public void Select()
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                Sockets.ADB.Select();
            }
            else
            {
                Binary.ADB.Select();
            }
        }

        /// <summary>
        /// Sets the given <paramref name="device"/> to <see cref="Selected"/>,
        /// depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="device">
        /// An <see cref="IDeviceInfo"/> to select.
        /// </param>
        public void Select(IDeviceInfo device)
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                Sockets.ADB.Select(device);
            }
            else
            {
                Binary.ADB.Select(device);
            }
        }

        /// <summary>
        /// Updates the given <see cref="IDeviceInfo"/> for usable ADB features,
        /// depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="device">
        /// An <see cref="IDeviceInfo"/> to update.
        /// </param>
        /// <seealso cref="IDeviceInfo.Features"/>
        public void Update(IDeviceInfo device)
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                Sockets.ADB.Update(device);
            }
            else
            {
                Binary.ADB.Update(device);
            }
        }

        #endregion

        #region IADBClient.Properties

        /// <summary>
        /// Gets a list of supported ADB features, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        public IEnumerable<string> Features
        {
            get
            {
                return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Features : Binary.ADB.Features;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether ADB is started or not.
        /// depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.IsStarted : Binary.ADB.IsStarted;
            }
        }

        /// <summary>
        /// Gets the current <see cref="IMonitor"/> of ADB, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        public IMonitor Monitor
        {
            get
            {
                return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Monitor : Binary.ADB.Monitor;
            }
        }

        /// <summary>
        /// Gets the current version of the ADB server, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        public Version? Version
        {
            get
            {
                return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Version : Binary.ADB.Version;
            }
        }

        #endregion

        #region IADBClient.Methods

        /// <summary>
        /// Connects to a device via Wi-Fi, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="ip">
        /// The <see cref="IPAddress"/> to connect to.
        /// </param>
        /// <param name="port">
        /// The port to connect to.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the connection was successful.
        /// </returns>
        public bool Connect(string ip, int port = 5555)
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Connect(ip, port) : Binary.ADB.Connect(ip, port);
        }

        /// <summary>
        /// Connects to a device via Wi-Fi, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="ip">
        /// The <see cref="IPAddress"/> to connect to.
        /// </param>
        /// <param name="port">
        /// The port to connect to.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the connection was successful.
        /// </returns>
        public bool Connect(IPAddress ip, int port = 5555)
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Connect(ip, port) : Binary.ADB.Connect(ip, port);
        }

        /// <summary>
        /// Connects to a device via Wi-Fi, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="device">
        /// A <see cref="IDeviceInfo"/> to connect to, the device gets <see cref="Update(IDeviceInfo)"/>d right afterwards.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the connection was successful.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="device"/> does not have a valid <see cref="IDeviceInfo.IpEndpoint"/> for connecting.
        /// This can also happen, if the <see cref="DeviceMode"/> is not <see cref="DeviceMode.ADB"/>,
        /// <see cref="DeviceMode.ADBSocket"/> or <see cref="DeviceMode.Recovery"/>.
        /// </exception>
        public bool Connect(IDeviceInfo device)
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Connect(device) : Binary.ADB.Connect(device);
        }

        /// <summary>
        /// Gets an <see cref="IEnumerable{T}"/> of <see cref="IDeviceInfo"/>,
        /// depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerable{T}"/> of <see cref="IDeviceInfo"/>.
        /// </returns>
        public IEnumerable<IDeviceInfo> Devices()
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Devices() : Binary.ADB.Devices();
        }

        /// <summary>
        /// Disconnects from all Wi-Fi devices, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <returns>
        /// <see langword="true"/>, if the disconnect was successful.
        /// </returns>
        /// <remarks>
        /// The disconnection of USB devices is impossible.
        /// </remarks>
        public bool Disconnect()
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Disconnect() : Binary.ADB.Disconnect();
        }

        /// <summary>
        /// Disconnects from a Wi-Fi device by ip and port, depending on
        /// the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="ip">
        /// The ip <see cref="IPAddress"/> to disconnect from.
        /// </param>
        /// <param name="port">
        /// The port to disconnect from.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the disconnection was successful.
        /// </returns>
        /// <remarks>
        /// The disconnection of USB devices is impossible.
        /// </remarks>
        public bool Disconnect(string ip, int port = 5555)
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Disconnect(ip, port) : Binary.ADB.Disconnect(ip, port);
        }

        /// <summary>
        /// Disconnects from a Wi-Fi device by ip and port, depending on
        /// the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="ip">
        /// The ip <see cref="IPAddress"/> to disconnect from.
        /// </param>
        /// <param name="port">
        /// The port to disconnect from.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the disconnection was successful.
        /// </returns>
        /// <remarks>
        /// The disconnection of USB devices is impossible.
        /// </remarks>
        public bool Disconnect(IPAddress ip, int port = 5555)
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Disconnect(ip, port) : Binary.ADB.Disconnect(ip, port);
        }

        /// <summary>
        /// Disconnects from a Wi-Fi <see cref="IDeviceInfo"/>, depending on
        /// the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="device">
        /// A <see cref="IDeviceInfo"/> to disconnect from, the device gets <see cref="IDeviceInfo.Update"/>d right afterwards.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the disconnect was successful.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="device"/> does not have a valid <see cref="IDeviceInfo.IpEndpoint"/> for disconnecting.
        /// This can also happen, if the <see cref="DeviceMode"/> is not <see cref="DeviceMode.ADB"/>,
        /// <see cref="DeviceMode.ADBSocket"/> or <see cref="DeviceMode.Recovery"/>.
        /// </exception>
        /// <remarks>
        /// The disconnection of USB devices is impossible.
        /// </remarks>
        public bool Disconnect(IDeviceInfo device)
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Disconnect(device) : Binary.ADB.Disconnect(device);
        }

        /// <summary>
        /// Destroys all ADB-instances and stops ADB, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="keepAlive">
        /// A flag indicating whether to keep ADB alive or not.
        /// </param>
        /// <remarks>
        /// The usage of the <paramref name="keepAlive"/> flag is only relevant in <see cref="BridgeMode.Binary"/> and will be ignored in <see cref="BridgeMode.Socket"/>.
        /// </remarks>
        public void Destroy(bool keepAlive = false)
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                Sockets.ADB.Destroy();
            }
            else
            {
                Binary.ADB.Destroy(keepAlive);
            }
        }

        /// <summary>
        /// Checks if ADB is still usable and performs a start respectively a hard restart
        /// of ADB, if its not operable anymore, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <returns>
        /// <see langword="true"/>, in <see cref="BridgeMode.Binary"/> if ADB is operable using its current process.
        /// <see langword="true"/> in <see cref="BridgeMode.Socket"/>.
        /// <see langword="false"/>, in <see cref="BridgeMode.Binary"/> if ADB is not more operable and a new process was created additionally.
        /// </returns>
        public bool IntegrityCheck()
        {
            return this.BridgeMode == BridgeMode.Socket || Binary.ADB.IntegrityCheck();
        }

        /// <summary>
        /// Checks if ADB is still usable and compatible to this wrapper and performs
        /// a start respectively a hard restart of ADB, if its not operable anymore,
        /// depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <returns>
        /// <see langword="true"/>, in <see cref="BridgeMode.Binary"/> if ADB is operable using its current process.
        /// <see langword="true"/> in <see cref="BridgeMode.Socket"/>.
        /// <see langword="false"/>, in <see cref="BridgeMode.Binary"/> if ADB is not more operable and a new process was created additionally.
        /// </returns>
        public bool IntegrityVersionCheck()
        {
            return this.BridgeMode == BridgeMode.Socket || Binary.ADB.IntegrityVersionCheck();
        }

        /// <summary>
        /// Generates an RSA key pair on local <paramref name="localKeyPath"/> and pushes the public
        /// key to the currently targeted device via running ADB process, depending on
        /// the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="localKeyPath">
        /// The local device path of the private key.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if <see cref="BridgeMode.Binary"/> brought true;
        /// <see langword="false"/>, if <see cref="BridgeMode.Binary"/> failed to generate the key.
        /// </returns>
        /// <see cref="Binary.ADB.Keygen(string)"/>.
        public bool Keygen(string localKeyPath)
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                throw ExFactory.NotSupported($"This feature is not supported by {typeof(Sockets.ADB)}.");
            }

            return Binary.ADB.Keygen(localKeyPath);
        }

        /// <summary>
        /// Opens the manufacturer's website in the default browser, depending on
        /// the current <see cref="BridgeMode"/>.
        /// </summary>
        public void Manufacturer()
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                Sockets.ADB.Manufacturer();
            }
            else
            {
                Binary.ADB.Manufacturer();
            }
        }

        /// <summary>
        /// Pairs with a wifi device by using <paramref name="host"/>,
        /// <paramref name="port"/>, and pairing <paramref name="key"/>,
        /// depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="host">
        /// The host to pair with.
        /// </param>
        /// <param name="port">
        /// The port to pair with.
        /// </param>
        /// <param name="key">
        /// The pairing key.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the pair was successful;
        /// <see langword="false"/>, otherwise.
        /// </returns>
        public bool Pair(string host, int port, string key)
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                throw ExFactory.NotSupported($"This feature is not supported by {typeof(Sockets.ADB)}.");
            }

            return Binary.ADB.Pair(host, port, key);
        }

        /// <summary>
        /// Pairs with a wifi device by using <paramref name="ip"/>,
        /// <paramref name="port"/>, and pairing <paramref name="key"/>,
        /// depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="ip">
        /// The <see cref="IPAddress"/> to pair with.
        /// </param>
        /// <param name="port">
        /// The port to pair with.
        /// </param>
        /// <param name="key">
        /// The pairing key.
        /// </param>
        /// <returns>
        /// <see langword="true"/>, if the pair was successful;
        /// <see langword="false"/>, otherwise.
        /// </returns>
        public bool Pair(IPAddress ip, int port, string key)
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                throw ExFactory.NotSupported($"This feature is not supported by {typeof(Sockets.ADB)}.");
            }

            return Binary.ADB.Pair(ip, port, key);
        }

        /// <summary>
        /// Starts ADB, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <returns>The <see cref="IEnumerable{T}"/> containing the shell output from ADB.</returns>
        public IEnumerable<string> Start()
        {
            return this.BridgeMode == BridgeMode.Socket ? Sockets.ADB.Start() : Binary.ADB.Start();
        }

        /// <summary>
        /// Stops ADB, depending on the current <see cref="BridgeMode"/>.
        /// </summary>
        /// <param name="force">Whether to force ADB to stop.</param>
        /// <remarks>
        /// For <see cref="BridgeMode.Binary"/> some commands can be performed multiple times and hang afterwards.
        /// This method helps who became stuck in those commands, using an independent ADB process and killing it from outside.
        /// In <see cref="Platform.Windows"/> you might experience that the allocated port of 5037 is protected by exclusive usage
        /// and cannot be reused after the method has been called (see PID 4).
        /// </remarks>
        public void Stop(bool force = false)
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                Sockets.ADB.Stop();
            }
            else
            {
                Binary.ADB.Stop(force);
            }
        }

        /// <summary>
        /// (Experimental) Blocks execution until any device is visible.
        /// The method is only available within <see cref="BridgeMode.Binary"/>.
        /// </summary>
        /// <param name="cancellationToken"></param>
        public void WaitForAnyDevice(CancellationToken cancellationToken)
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                throw ExFactory.NotImplementedFeature(typeof(Sockets.ADB));
            }

            Binary.ADB.WaitForAnyDevice(cancellationToken);
        }

        /// <summary>
        /// (Experimental) Blocks execution until any device using the specified
        /// <paramref name="serial"/> is visible. The method is only available within
        /// <see cref="BridgeMode.Binary"/>.
        /// </summary>
        /// <param name="serial">An adb serial or a unique part of it.</param>
        /// <param name="cancellationToken"></param>
        public void WaitForAnyDevice(string serial, CancellationToken cancellationToken)
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                throw ExFactory.NotImplementedFeature(typeof(Sockets.ADB));
            }

            Binary.ADB.WaitForAnyDevice(serial, cancellationToken);
        }

        /// <summary>
        /// (Experimental) Blocks execution until the adb client
        /// is completely <see cref="DeviceState.Online"/> via specific <see cref="Transport"/>.
        /// The method is only available within <see cref="BridgeMode.Binary"/>.
        /// </summary>
        /// <param name="transport">A <see cref="Transport"/> to check.</param>
        /// <param name="state">A <see cref="DeviceState"/> to check.</param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// <list type="bullet">
        /// <item><description>If no <paramref name="transport"/> is set, it doesn't matter which.<br/></description></item>
        /// <item><description>If a <paramref name="transport"/> like <see cref="Transport.Local"/> is set without a <paramref name="state"/> like <see cref="DeviceState.Recovery"/> then the only <paramref name="state"/> that will be detected is <see cref="DeviceState.Online"/>.</description></item>
        /// <item><description>If only the <paramref name="state"/> is set then <see cref="Transport.USB"/> is assumed by default.</description></item>
        /// <item><description>If none or just <see cref="Transport.Any"/> is set <see cref="Transport"/> is overridden by:
        /// <list type="bullet">
        /// <item>
        ///     <term><see cref="Transport.USB"/></term>
        ///     <description>If the <paramref name="state"/> is <see cref="DeviceState.Fastboot"/></description>
        /// </item>
        /// <item>
        ///     <term><see cref="Transport.USB"/> or <see cref="Transport.Local"/></term>
        ///     <description>If the <paramref name="state"/> is <see cref="DeviceState.Recovery"/> or <see cref="DeviceState.Sideload"/></description>
        /// </item></list></description></item>
        /// </list>
        /// </remarks>
        public void WaitFor(Transport transport, DeviceState state, CancellationToken cancellationToken)
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                throw ExFactory.NotImplementedFeature(typeof(Sockets.ADB));
            }

            Binary.ADB.WaitFor(transport, state, cancellationToken);
        }

        /// <summary>
        /// (Experimental) Blocks execution until the device using the specified
        /// <paramref name="serial"/> is completely <see cref="DeviceState.Online"/> via specific <see cref="Transport"/>.
        /// The method is only available within <see cref="BridgeMode.Binary"/>.
        /// </summary>
        /// <param name="serial">An adb serial or a unique part of it.</param>
        /// <param name="transport">A <see cref="Transport"/> to check.</param>
        /// <param name="state">A <see cref="DeviceState"/> to check.</param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// <list type="bullet">
        /// <item><description>If no <paramref name="transport"/> is set, it doesn't matter which.<br/></description></item>
        /// <item><description>If a <paramref name="transport"/> like <see cref="Transport.Local"/> is set without a <paramref name="state"/> like <see cref="DeviceState.Recovery"/> then the only <paramref name="state"/> that will be detected is <see cref="DeviceState.Online"/>.</description></item>
        /// <item><description>If only the <paramref name="state"/> is set then <see cref="Transport.USB"/> is assumed by default.</description></item>
        /// <item><description>If none or just <see cref="Transport.Any"/> is set <see cref="Transport"/> is overridden by:
        /// <list type="bullet">
        /// <item>
        ///     <term><see cref="Transport.USB"/></term>
        ///     <description>If the <paramref name="state"/> is <see cref="DeviceState.Fastboot"/></description>
        /// </item>
        /// <item>
        ///     <term><see cref="Transport.USB"/> or <see cref="Transport.Local"/></term>
        ///     <description>If the <paramref name="state"/> is <see cref="DeviceState.Recovery"/> or <see cref="DeviceState.Sideload"/></description>
        /// </item></list></description></item>
        /// </list>
        /// </remarks>
        public void WaitFor(string serial, Transport transport, DeviceState state, CancellationToken cancellationToken)
        {
            if (this.BridgeMode == BridgeMode.Socket)
            {
                throw ExFactory.NotImplementedFeature(typeof(Sockets.ADB));
            }

            Binary.ADB.WaitFor(serial, transport, state, cancellationToken);
        }

        /// <summary>
        /// Occurs, when the current <see cref="IMonitor"/> of ADB has been removed a <see cref="IDeviceInfo"/>.
        /// </summary>
        public event DeviceRemovedEventHandler? Removed
        {
            add { this._removed += value; }
            remove
            {
                if (this._removed != null)
                {
                    this._removed -= value;
                }
            }
        }

        /// <summary>
        /// Occurs, when the current <see cref="IMonitor"/> of ADB has been
        /// <see cref="IMonitor.Select"/>ed a <see cref="IDeviceInfo"/>.
        /// </summary>
        public event DeviceSelectedEventHandler? Selected
        {
            add { this._selected += value; }
            remove
            {
                if (this._selected != null)
                {
                    this._selected -= value;
                }
            }
        }

        /// <summary>
        /// Occurs, when ADB has been started.
        /// </summary>
        public event ADBStartedEventHandler? Started
        {
            add { this._started += value; }
            remove
            {
                if (this._started != null)
                {
                    this._started -= value;
                }
            }
        }

        /// <summary>
        /// Occurs, when ADB has been stopped.
        /// </summary>
        public event ADBStoppedEventHandler? Stopped
        {
            add { this._stopped += value; }
            remove
            {
                if (this._stopped != null)
                {
                    this._stopped -= value;
                }
            }
        }

        /// <summary>
        /// Occurs, when the current <see cref="IMonitor"/> of ADB has added a <see cref="IDeviceInfo"/>.
        /// </summary>
        public event MonitorAddedEventHandler? MonitorAdded
        {
            add { this._monitorAdded += value; }
            remove
            {
                if (this._monitorAdded != null)
                {
                    this._monitorAdded -= value;
                }
            }
        }

        /// <summary>
        /// Occurs, when the current <see cref="IMonitor"/> of ADB has changed a <see cref="IDeviceInfo"/>.
        /// </summary>
        public event MonitorChangedEventHandler? MonitorChanged
        {
            add { this._monitorChanged += value; }
            remove
            {
                if (this._monitorChanged != null)
                {
                    this._monitorChanged -= value;
                }
            }
        }

        /// <summary>
        /// Occurs, when the current <see cref="IMonitor"/> of ADB has removed a <see cref="IDeviceInfo"/>.
        /// </summary>
        public event MonitorRemovedEventHandler? MonitorRemoved
        {
            add { this._monitorRemoved += value; }
            remove
            {
                if (this._monitorRemoved != null)
                {
                    this._monitorRemoved -= value;
                }
            }
        }

        /// <summary>
        /// Occurs, when the current <see cref="IMonitor"/> of ADB has been started.
        /// </summary>
        public event MonitorStartedEventHandler? MonitorStarted
        {
            add { this._monitorStarted += value; }
            remove
            {
                if (this._monitorStarted != null)
                {
                    this._monitorStarted -= value;
                }
            }
        }

        /// <summary>
        /// Occurs, when the current <see cref="IMonitor"/> of ADB has been stopped.
        /// </summary>
        public event MonitorStoppedEventHandler? MonitorStopped
        {
            add { this._monitorStopped += value; }
            remove
            {
                if (this._monitorStopped != null)
                {
                    this._monitorStopped -= value;
                }
            }
        }

        #endregion

        #region Methods

        private void AssignHandler(BridgeMode mode)
        {
            if (mode == BridgeMode.Binary)
            {
                Binary.ADB.Removed += OnRemoved;
                Binary.ADB.Selected += OnSelected;
                Binary.ADB.Started += OnStarted;
                Binary.ADB.Stopped += OnStopped;
                Binary.ADB.Monitor.Added += OnMonitorAdded;
                Binary.ADB.Monitor.Changed += OnMonitorChanged;
                Binary.ADB.Monitor.Removed += OnMonitorRemoved;
                Binary.ADB.Monitor.Started += OnMonitorStarted;
                Binary.ADB.Monitor.Stopped += OnMonitorStopped;
            }
            else if (mode == BridgeMode.Socket)
            {
                Sockets.ADB.Removed += OnRemoved;
                Sockets.ADB.Selected += OnSelected;
                Sockets.ADB.Started += OnStarted;
                Sockets.ADB.Stopped += OnStopped;
                Sockets.ADB.Monitor.Added += OnMonitorAdded;
                Sockets.ADB.Monitor.Changed += OnMonitorChanged;
                Sockets.ADB.Monitor.Removed += OnMonitorRemoved;
                Sockets.ADB.Monitor.Started += OnMonitorStarted;
                Sockets.ADB.Monitor.Stopped += OnMonitorStopped;
            }
        }

        private void RemoveHandler(BridgeMode mode)
        {
            if (mode == BridgeMode.Binary)
            {
                Binary.ADB.Removed -= OnRemoved;
                Binary.ADB.Selected -= OnSelected;
                Binary.ADB.Started -= OnStarted;
                Binary.ADB.Stopped -= OnStopped;
                Binary.ADB.Monitor.Added -= OnMonitorAdded;
                Binary.ADB.Monitor.Changed -= OnMonitorChanged;
                Binary.ADB.Monitor.Removed -= OnMonitorRemoved;
                Binary.ADB.Monitor.Started -= OnMonitorStarted;
                Binary.ADB.Monitor.Stopped -= OnMonitorStopped;
            }
            else if (mode == BridgeMode.Socket)
            {
                Sockets.ADB.Removed -= OnRemoved;
                Sockets.ADB.Selected -= OnSelected;
                Sockets.ADB.Started -= OnStarted;
                Sockets.ADB.Stopped -= OnStopped;
                Sockets.ADB.Monitor.Added -= OnMonitorAdded;
                Sockets.ADB.Monitor.Changed -= OnMonitorChanged;
                Sockets.ADB.Monitor.Removed -= OnMonitorRemoved;
                Sockets.ADB.Monitor.Started -= OnMonitorStarted;
                Sockets.ADB.Monitor.Stopped -= OnMonitorStopped;
            }
        }

        private void OnRemoved(object sender, DeviceRemovedEventArgs e)
        {
            this._removed?.Invoke(sender, e);
        }

        private void OnSelected(object sender, DeviceSelectedEventArgs e)
        {
            this._selected?.Invoke(sender, e);
        }

        private void OnStarted(object sender, EventArgs e)
        {
            this._started?.Invoke(sender, e);
        }

        private void OnStopped(object sender, EventArgs e)
        {
            this._stopped?.Invoke(sender, e);
        }

        private void OnMonitorAdded(object sender, MonitorAddedEventArgs e)
        {
            this._monitorAdded?.Invoke(sender, e);
        }

        private void OnMonitorChanged(object sender, MonitorChangedEventArgs e)
        {
            this._monitorChanged?.Invoke(sender, e);
        }

        private void OnMonitorRemoved(object sender, MonitorRemovedEventArgs e)
        {
            this._monitorRemoved?.Invoke(sender, e);
        }

        private void OnMonitorStarted(object sender, EventArgs e)
        {
            this._monitorStarted?.Invoke(sender, e);
        }

        private void OnMonitorStopped(object sender, EventArgs e)
        {
            this._monitorStopped?.Invoke(sender, e);
        }

        #endregion

        #endregion
    }

    #region Custom EventArgs

    /// <summary>
    /// Represents event data for <see cref="ADBridge.Switching"/> events.
    /// </summary>
    public class ADBridgeSwitchingEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ADBridgeSwitchingEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The <see cref="ADBridge"/> which is about to <see cref="ADBridge.Switch(BridgeMode)"/>.
        /// </param>
        /// <param name="oldMode">
        /// The <see cref="BridgeMode"/> from which the <paramref name="source"/> is about to switch.
        /// </param>
        /// <param name="newMode">
        /// The <see cref="BridgeMode"/> to which the <paramref name="source"/> is about to switch.
        /// </param>
        public ADBridgeSwitchingEventArgs(ADBridge source, BridgeMode oldMode, BridgeMode newMode)
        {
            this.OldMode = oldMode;
            this.NewMode = newMode;
            this.Source = source;
        }

        /// <summary>
        /// Gets the current <see cref="BridgeMode"/>, where <see cref="NewMode"/> is about to override.
        /// </summary>
        public BridgeMode OldMode { get; }

        /// <summary>
        /// Gets the new <see cref="BridgeMode"/>, where <see cref="OldMode"/> is about to override.
        /// </summary>
        public BridgeMode NewMode { get; }

        /// <summary>
        /// Gets the <see cref="ADBridge"/> which is about to <see cref="ADBridge.Switch(BridgeMode)"/>.
        /// </summary>
        public ADBridge Source { get; }
    }

    /// <summary>
    /// Represents event data for <see cref="ADBridge.Switched"/> events.
    /// </summary>
    public class ADBridgeSwitchedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ADBridgeSwitchedEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The <see cref="ADBridge"/> has <see cref="ADBridge.Switch(BridgeMode)"/>ed.
        /// </param>
        /// <param name="oldMode">
        /// The <see cref="BridgeMode"/> from which the <paramref name="source"/> has switched.
        /// </param>
        /// <param name="newMode">
        /// The <see cref="BridgeMode"/> to which the <paramref name="source"/> has switched.
        /// </param>
        public ADBridgeSwitchedEventArgs(ADBridge source, BridgeMode oldMode, BridgeMode newMode)
        {
            this.OldMode = oldMode;
            this.NewMode = newMode;
            this.Source = source;
        }

        /// <summary>
        /// Gets the <see cref="BridgeMode"/> from which we switched.
        /// </summary>
        public BridgeMode OldMode { get; }

        /// <summary>
        /// Gets the <see cref="BridgeMode"/> to which we switched.
        /// </summary>
        public BridgeMode NewMode { get; }

        /// <summary>
        /// Gets the <see cref="ADBridge"/> which has <see cref="ADBridge.Switch(BridgeMode)"/>ed.
        /// </summary>
        public ADBridge Source { get; }
    }

    #endregion
}
