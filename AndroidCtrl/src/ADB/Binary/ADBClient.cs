/*
 * Wraps one device known to the bridge server and answers queries about it by opening short-lived
 * Channel connections. Actions such as emu, forward, reverse and wait-for instead go through Exec,
 * which runs the adb binary as a background process. LastState is shared by everything: GetState
 * rewrites it, SetOffline forces it to Offline, and the channel factories return null unless the
 * server is started and the state passes IsADB. Query methods open their channel with timeout -1
 * and dispose it through using. SetOffline raises Closing, which makes every open Channel of this
 * client dispose itself.
 */
using AndroidCtrl.ADB.Device.Screen;
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrl.ADB.Shares;
using AndroidCtrl.Internal;
using AndroidCtrl.ProcessModels;
using AndroidCtrl.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static AndroidCtrl.Tools.ToolBox;

namespace AndroidCtrl.ADB.Binary;

/// <summary>It's able to communicate with a device.</summary>
public sealed class ADBClient : ADBClientBase
{
    internal ADBClient(string device, DeviceState state) : base(device)
    {
        LastState = state;
        // Any cache reset raised by the base class also drops the cached feature list, so the next
        // Features read asks the server again.
        CacheReset += (s, e) =>
        {
            lock (syncFeatures)
            {
                _features = null;
            }
        };
    }

    private string[] _features;
    #region Properties
    /// <summary>Gets a list of supported features of this device.</summary>
    /// <value>Returns an array of supported features.</value>
    public override IEnumerable<string> Features
    {
        get
        {
            lock (syncFeatures)
            {
                // The server is asked only when nothing is cached. A failed query on a device in
                // any other state leaves the field null, so every later read retries.
                if (_features is null)
                {
                    // Timeout -1 is passed through unchanged, since only 0 maps to CmdTimeout, so
                    // the Channel starts no close timer. A null channel makes the null-conditional
                    // Open below count as a failed query.
                    using var channel = (Channel)GetChannel(-1);
                    if (channel?.Open(ChannelMode.HostSerial, "features") is true)
                    {
                        // The reply is one comma-separated text. A null reply leaves the cache
                        // empty.
                        _features = channel.ReadText()?.Split(',');
                    }
                    // When the query fails but the last known state is Device, Recovery or Rescue,
                    // a minimal fallback list is cached. It stays until the next CacheReset,
                    // because a cached value is never queried again.
                    if (_features is null && LastState is DeviceState.Device or DeviceState.Recovery or DeviceState.Rescue)
                    {
                        _features = new string[] { "shell", "stat" };
                    }
                }
                // Returns an empty sequence, never null, when nothing could be determined.
                return _features ?? Enumerable.Empty<string>();
            }
        }
    }
    /// <summary>Gets the protocol version.</summary>
    /// <value>Returns the version.</value>
    public override uint Version
    {
        get
        {
            if (ADB.IsStarted)
            {
                // This is a server-wide query. The channel has no client, so its DeviceID is null,
                // which Host mode does not use. Its 5000 ms timer closes it if the reply never
                // comes.
                using var chn = new Channel(null, 5000);
                if (chn.Open(ChannelMode.Host, "version"))
                {
                    var buffer = new byte[4];
                    // The reply is its hex length (4) and then four hex digits; a single Read must
                    // deliver the digits, a short read falls through to 0.
                    if (chn.ReadHexLength() is 4 && chn.Read(buffer, 0, 4) is 4)
                    {
                        // The four reply bytes are decoded as text and converted back with
                        // ToBytes. The first two resulting bytes are then read big-endian, giving
                        // a value in 0..65535.
                        return chn.OutputEncoding.GetString(buffer, 0, 4).ToBytes().GetUInt16BE(0);
                    }
                }
            }
            // A result of 0 means the server is not started or the query failed.
            return default;
        }
    }
    #endregion
    #region Methods
    /// <inheritdoc/>
    public override IChannel GetChannel() =>
        ADB.IsStarted && LastState.IsADB() ? new Channel(this, CmdTimeout) : null;
    /// <inheritdoc/>
    public override IChannel GetChannel(int timeout) =>
        ADB.IsStarted && LastState.IsADB() ? new Channel(this, timeout == 0 ? CmdTimeout : timeout) : null;
    /// <inheritdoc/>
    public override IFramebuffer GetFramebuffer() =>
        ADB.IsStarted ? Device.Screen.GetFramebuffer() : null;
    /// <inheritdoc/>
    public override IShell GetShell() =>
        ADB.IsStarted && LastState.IsADB() ? new AndroidCtrl.ADB.Device.Shell.Shell(this) : null;

    /// <inheritdoc/>
    /// <param name="cmd">The command.</param>
    public override IEnumerable<string> Emu(string cmd, ProcessResponseEventHandler responseEventHandler, int timeout = 0)
    {
        if (string.IsNullOrEmpty(cmd))
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
        }

        // The console command is handed to the adb binary as "emu <cmd>", so Exec's timeout rule
        // applies, where 0 means CmdTimeout.
        return Exec($"emu {cmd}", responseEventHandler, timeout);
    }

    /// <summary>Execute an adb command.</summary>
    /// <param name="cmd">The cmd.</param>
    /// <param name="timeout">The timeout in milliseconds.</param>
    /// <returns>Returns the command output.</returns>
    public IEnumerable<string> Execute(string cmd, int timeout = 0) =>
        Execute(cmd, null, timeout);

    /// <summary>Execute an adb command.</summary>
    /// <param name="cmd">The cmd.</param>
    /// <param name="responseEventHandler">The <see cref="ProcessResponseEventHandler" /> delegate.</param>
    /// <param name="timeout">The timeout in milliseconds.</param>
    public IEnumerable<string> Execute(string cmd, ProcessResponseEventHandler responseEventHandler, int timeout = 0)
    {
        if (string.IsNullOrEmpty(cmd))
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
        }

        return Exec(cmd, responseEventHandler, timeout);
    }

    /// <inheritdoc/>
    public override IEnumerable<string> Forward(string args, FRPortType localPortType, string localPort, FRPortType remotePortType, string remotePort)
    {
        // Pieces are appended in order: args first, then the local endpoint, and the remote
        // endpoint only when a local one was given. A remote port alone is therefore ignored; args
        // "--remove-all" with no ports gives "forward --remove-all".
        var cmd = $"forward ";
        if (!string.IsNullOrEmpty(args))
        {
            cmd = $"{cmd}{args}";
        }
        if (!string.IsNullOrEmpty(localPort))
        {
            cmd = $"{cmd} {ToolBox.GetEnumString(localPortType)}:{localPort}";
            if (!string.IsNullOrEmpty(remotePort))
            {
                cmd = $"{cmd} {ToolBox.GetEnumString(remotePortType)}:{remotePort}";
            }
        }

        // With no args and no local port, nothing is run and an empty sequence comes back.
        return cmd == "forward " ? Enumerable.Empty<string>() : Exec(cmd);
    }

    /// <summary>Gets the <b>dev</b> path.</summary>
    /// <returns>Returns the <b>dev</b> path.</returns>
    public override string GetDevPath()
    {
        using var channel = (Channel)GetChannel(-1);
        // Any failure, including a null channel or a null reply, yields an empty string rather
        // than null.
        return channel?.Open(ChannelMode.HostSerial, "get-devpath") is true
            ? channel.ReadText() ?? string.Empty
            : string.Empty;
    }

    /// <summary>Gets the serial number of the device.</summary>
    /// <returns>Returns the serial of the device.</returns>
    public override string GetSerial()
    {
        using var channel = (Channel)GetChannel(-1);
        return channel?.Open(ChannelMode.HostSerial, "get-serialno") is true
            ? channel.ReadText() ?? string.Empty
            : string.Empty;
    }

    /// <summary>Gets the <see cref="DeviceState" />.</summary>
    /// <returns>Returns <see cref="DeviceState.None" /> if the state could not be read, otherwise it returns <see cref="DeviceState" />.</returns>
    public override DeviceState GetState()
    {
        using var channel = (Channel)GetChannel(-1);
        // Reading the state also stores it in LastState. A failed query or an unparsable reply
        // stores the default state, which the summary calls None. Parsing ignores case, so
        // "device" maps to DeviceState.Device.
        return channel?.Open(ChannelMode.HostSerial, "get-state") is true
            ? LastState = Enum.TryParse<DeviceState>(channel.ReadText(), true, out var state) ? state : default
            : LastState = default;
    }

    /// <inheritdoc/>
    public override Transport GetTransport()
    {
        // Scans the server's device list for the entry whose serial equals this client's ID,
        // returning Transport.None when it is absent.
        foreach (var dev in ADB.Devices())
        {
            if (dev.Serial == ID)
            {
                return dev.Transport;
            }
        }
        return Transport.None;
    }

    /// <summary>Restarts the <b>adb</b> daemon.</summary>
    /// <param name="mode">The <see cref="ADBClient.Reconnect" /> type.</param>
    /// <returns>Upon disconnection, returns <b>false</b>, otherwise <b>true</b>.</returns>
    public override bool Reconnect(Reconnect mode)
    {
        using var channel = (Channel)GetChannel(-1);
        // Offline asks the whole server in Host mode and accepts any reply starting with
        // "reconnecting". Device targets this serial and requires "reconnecting <ID>". Both
        // comparisons ignore case, and a null channel or any other mode gives false.
        return mode switch
        {
            AndroidCtrl.ADB.Reconnect.Offline => channel?.Open(ChannelMode.Host, "reconnect-offline") is true && channel?.ReadText()?.StartsWith("reconnecting", StringComparison.OrdinalIgnoreCase) == true,
            AndroidCtrl.ADB.Reconnect.Device => channel?.Open(ChannelMode.HostSerial, "reconnect") is true && channel?.ReadText()?.StartsWith($"reconnecting {ID}", StringComparison.OrdinalIgnoreCase) == true,
            _ => false,
        };
    }

    /// <inheritdoc/>
    public override IEnumerable<string> Reverse(string args, FRPortType remotePortType, string remotePort, FRPortType localPortType, string localPort)
    {
        // Mirrors Forward with the endpoints swapped: the remote endpoint comes first, and the
        // local one is added only when a remote one was given.
        var cmd = "reverse ";
        if (!string.IsNullOrEmpty(args))
        {
            cmd = $"{cmd}{args}";
        }
        if (!string.IsNullOrEmpty(remotePort))
        {
            cmd = $"{cmd} {ToolBox.GetEnumString(remotePortType)}:{remotePort}";
            if (!string.IsNullOrEmpty(localPort))
            {
                cmd = $"{cmd} {ToolBox.GetEnumString(localPortType)}:{localPort}";
            }
        }

        return cmd == "reverse " ? Enumerable.Empty<string>() : Exec(cmd);
    }

    /// <inheritdoc/>
    public override void WaitFor(Transport transport, DeviceState state, CancellationToken cancellationToken)
    {
        if (state == DeviceState.Unknown)
        {
            throw ExFactory.Argument(nameof(state), $"The {typeof(DeviceState)} can't be {DeviceState.Unknown}.");
        }

        if (transport == Transport.None)
        {
            throw ExFactory.Argument(nameof(transport), $"The {typeof(Transport)} can't be {Transport.None}.");
        }

        // Timeout -1 reaches Exec and is passed on unchanged, unlike 0. After the process returns,
        // a cancelled token turns the return into an OperationCanceledException, so callers can
        // tell a cancelled wait from a finished one.
        _ = Exec($"wait-for-{ToolBox.GetEnumString(transport)}-{ToolBox.GetEnumString(state)}", null, cancellationToken, -1);
        cancellationToken.ThrowIfCancellationRequested();
    }
    #endregion
    #region Privates
    private IEnumerable<string> Exec(string cmd, ProcessResponseEventHandler responseEventHandler = null, int timeout = 0) =>
        Exec(cmd, responseEventHandler, CancellationToken.None, timeout);
    private IEnumerable<string> Exec(string cmd, ProcessResponseEventHandler responseEventHandler, CancellationToken cancellationToken, int timeout = 0)
    {
        if (string.IsNullOrEmpty(cmd))
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
        }

        // Nothing runs while the server is stopped, except a command ending in "start-server",
        // which lets the server be started through this path. A timeout of 0 means CmdTimeout; any
        // other value, -1 included, is passed on as given.
        return ADB.IsStarted || cmd.EndsWith("start-server", StringComparison.Ordinal)
            ? General.ExecuteBGv2(ADB.PATH_BINARY, General.FormProcessArgs(ID, cmd), responseEventHandler, cancellationToken, timeout == 0 ? CmdTimeout : timeout)
            : Enumerable.Empty<string>();
    }
    #endregion
    #region Friends
    private event EventHandler _closing;
    /// <summary>
    /// Channels of this client subscribe here in their constructor, and the event is raised only by
    /// SetOffline.
    /// </summary>
    internal event EventHandler Closing { add => _closing += value; remove { if (_closing is not null) _closing -= value; } }

    /// <summary>
    /// Guards _features against concurrent Features reads and the CacheReset handler.
    /// </summary>
    private readonly object syncFeatures = new();

    internal override void SetOffline(bool forceScan)
    {
        // Remembers whether the device was already offline, so a forced scan is requested only on
        // the transition into Offline. Repeated calls still raise Closing but do not rescan.
        var oldState = LastState == DeviceState.Offline;
        // Subscribed Channels dispose themselves here, so open connections to this device are torn
        // down before the state changes.
        _closing?.Invoke(this, EventArgs.Empty);
        LastState = DeviceState.Offline;
        if (!oldState && forceScan) { ADB.Monitor.ForceScan(); }
    }
    #endregion
}
