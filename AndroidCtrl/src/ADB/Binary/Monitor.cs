/*
 * Watches the debug bridge server's device list on one long-running background task and turns each
 * difference into Added, Changed or Removed events. Start opens a host channel with
 * track-devices-l, and each loop pass reads a block of text, parses every line into a DeviceInfo,
 * compares the result with the _check cache keyed by serial, passes each change to ADB.Update and
 * raises the events. Unless the server has already sent the next list, it then waits on _wait for
 * Interval milliseconds or until ForceScan or Close sets it. _check is shared by the loop,
 * ForceScan and Close, and the loop guards it with syncCheck. When the loop ends, devices still
 * cached are reported removed as Offline, _ch is cleared and Stopped is raised.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AndroidCtrl.Internal;
using System.Text.RegularExpressions;

namespace AndroidCtrl.ADB.Binary;

/// <summary>Provides an ADB Binary Monitor instance.</summary>
public sealed class Monitor : IDisposable, IMonitor {
    /// <summary>Monitor havew been disposed.</summary>
    private bool _disposed;

    /// <summary>Internal channel used for binary communication.</summary>
    private Channel? _ch;

    /// <summary>Thread container for the internal thread.</summary>
    private Task? _monitorTask;

    /// <summary>Event triggered when <see cref="DeviceInfo"/>(s) is/are added to the list of ADB devices.</summary>
    private event MonitorAddedEventHandler? _added;

    /// <summary>Event triggered when one or more Device(s) has/have changed. A Device tuple states are different in this check to the tuple(s) previously found.</summary>
    private event MonitorChangedEventHandler? _changed;

    /// <summary>Event triggered when <see cref="DeviceInfo"/>(s) is/are removed from the list of ADB devices.</summary>
    private event MonitorRemovedEventHandler? _removed;

    /// <summary>Event triggered when the monitor has been started.</summary>
    private event MonitorStartedEventHandler? _started;

    /// <summary>Event triggered when the monitor has been stopped.</summary>
    private event MonitorStoppedEventHandler? _stopped;

    /// <summary>An auto reset <see cref="EventWaitHandle"/> used to manage forced scans and control the interval scan time interval.</summary>
    private readonly AutoResetEvent _wait = new(false);

    /// <summary>A list of checked <see cref="DeviceInfo"/> instances.</summary>
    private readonly Dictionary<string, IDeviceInfo> _check = new();

    /// <summary>An <see cref="object"/> used to lock the sync process for cross-thread data integrity when <see cref="_check"/> is in use.</summary>
    private readonly object syncCheck = new();

    /// <summary>An <see cref="object"/> used to lock the forced scan process for cross-thread data integrity.</summary>
    private readonly object syncForceScan = new();

    /// <summary>A measure of how often to check for changes in milliseconds.</summary>
    public int Interval { get; set; } = 1000;

    /// <summary>Initializes a new instance of the <see cref="Monitor"/> class.</summary>
    internal Monitor() {
    }

    /// <summary>Finalizes an instance of the <see cref="Monitor"/> class.</summary>
    ~Monitor() {
        // The finalizer path runs only Close; _ch and _wait are disposed only on an explicit
        // Dispose.
        Dispose(false);
    }

    /// <summary>Dispose of the classes resources by disconnecting from the socket, stopping the monitoring task, and free the resources.</summary>
    public void Dispose() {
        Dispose(true);
        // Dispose(true) has already run Close, so the finalizer has nothing left to do.
        GC.SuppressFinalize(this);
    }

    /// <summary>Dispose of the classes resources by disconnecting from the socket, stopping the monitoring task, and free the resources.</summary>
    /// <param name="disposing">Indicates whether the instance is being disposed (<c>true</c>) or finalized (<c>false</c>).</param>
    private void Dispose(bool disposing) {
        // Close acts only while the monitor is running; passing true also drops every subscriber,
        // so no handler is called after disposal.
        if (!_disposed) {
            // Force all classes to be disposed
            Close(true);
            _disposed = true;
        }
        if (disposing) {
            // Dispose all synced classes
            _ch?.Dispose();
            _wait.Dispose();
        }
    }

    /// <summary>Gets a value indicating if the monitoring task is started.</summary>
    /// <value>Returns value <c>true</c> if the monitoring task is started; otherwise <c>false</c>.</value>
    public bool IsStarted => _monitorTask?.Status == TaskStatus.Running && (_ch?.IsConnected ?? false);

    /// <summary>Gets the communciation mode the monitor uses.</summary>
    /// <value>Returns enum <see cref="MonitorMode.Binary"/>.</value>
    public MonitorMode Mode => MonitorMode.Binary;

    /// <summary>Triggers a forced scan, does not wait for interval delay.</summary>
    public void ForceScan() => ForceScan(resetCache: false);

    /// <summary>Triggers a forced scan, does not wait for interval delay.</summary>
    /// <param name="resetCache">A flag whether to clear the cache for a full refresh of devices (<c>true</c>) or to do a cached comparison (<c>false</c>).</param>
    public void ForceScan(bool resetCache) {
        // Serialises concurrent ForceScan calls so a cache reset and its wake-up signal stay
        // paired.
        lock (syncForceScan) {
            // While stopped this does nothing, so a requested cache reset is not remembered for a
            // later Start.
            if (!IsStarted)
                return;

            // With an empty cache, the next scan reports every listed device as added, which gives
            // subscribers a full refresh.
            if (resetCache)
                lock (syncCheck) {
                    // Taken so the clear cannot interleave with the loop's diff and cache rebuild.
                    _check.Clear();
                }
            // Releases the loop from its WaitOne before Interval elapses; the AutoResetEvent then
            // resets itself after freeing that one waiter.
            _wait.Set();
        }
    }

    /// <summary>Starts the monitor from a separate thread, allowing for asynchronous detection of <see cref="DeviceInfo"/>(s) state changes.</summary>
    /// <returns>Returns <c>true</c> if threaded monitor successfully started; otherwise <c>false</c> or if already started.</returns>
    public bool Start() {
        // Refuses when the bridge server is not running or this monitor already is; IsStarted
        // needs both a running task and a connected channel.
        if (!ADB.IsStarted || IsStarted)
            return false;
        // LongRunning gives the blocking loop its own thread instead of holding a pool thread.
        _monitorTask = Task.Factory.StartNew(() => {
            // These locals and lists are reused on every pass; each event list is cleared right
            // after its event is raised.
            var i = 0;
            var found = false;
            string[]? devicesText;
            IDeviceInfo item;

            var deviceList = new List<IDeviceInfo>();
            var added = new List<IDeviceInfo>();
            var updated = new List<IDeviceInfo>();
            var removed = new List<IDeviceInfo>();

            // Raised on the worker thread before the channel is opened, so handlers run even if
            // Open then fails.
            _started?.Invoke(this, EventArgs.Empty);
            // Assigns both the local and the field: the using disposes the channel when the loop
            // exits, while the field is what IsStarted and Close inspect.
            using (var ch = _ch = new Channel(null, -1)) {
                // Open channel to ADB server
                if (_ch.Open(ChannelMode.Host, "track-devices-l")) {
                    // Ends once the channel is no longer connected, for example after Close calls
                    // _ch.Close.
                    while (IsStarted) {
                        try {
                            // Set wait event to false before conducting scan
                            _wait.Reset();

                            // Splits on CRLF and drops empty lines; a null read or an empty list
                            // takes the else branch, which treats every cached device as gone.
                            devicesText = _ch.ReadText()?.Split(Helper.SPLIT_CRLF, StringSplitOptions.RemoveEmptyEntries);

                            // Is any devices connected
                            if ((devicesText?.Length ?? 0) > 0) {
                                // Reset collection
                                deviceList.Clear();

                                // Parse each devices info
                                for (i = 0; i < devicesText!.Length; i++) {
                                    var capture = Regex.Match(devicesText[i], @"^(?<SERIAL>((?<IP>.*?):(?<PORT>[0-9]{1,5})|.*?))\s{1,}(?<STATE>[a-zA-Z]{1,})(\s{1,}product:\s{0,}(?<PRODUCT>.*?))?(\s{1,}model:\s{0,}(?<MODEL>.*?))?(\s{1,}device:\s{0,}(?<DEVICE>.*?))?(\s{1,}transport_id:\s{0,}(?<TRANSPORT_ID>.*?))?$", RegexOptions.IgnoreCase).Groups;

                                    // A line with no serial or state is skipped and never reaches
                                    // the cache.
                                    if (!string.IsNullOrEmpty(capture["SERIAL"].Value) && !string.IsNullOrEmpty(capture["STATE"].Value)) {
                                        // A missing or non-numeric transport_id becomes -1.
                                        if (!int.TryParse(capture["TRANSPORT_ID"].Value, out var transID))
                                            transID = -1;

                                        // The address constructor is used only when the IP part
                                        // parses as an IPAddress and the port as an int; otherwise
                                        // the serial is kept as plain text. A state name that is
                                        // not in DeviceState, compared case-insensitively, becomes
                                        // Unknown.
                                        if (!string.IsNullOrEmpty(capture["IP"].Value) && IPAddress.TryParse(capture["IP"].Value, out var ip) && int.TryParse(capture["PORT"].Value, out var port))
                                            deviceList.Add(new DeviceInfo(DeviceMode.ADB, capture["SERIAL"].Value, Enum.TryParse(capture["STATE"].Value, true, out DeviceState deviceState) ? deviceState : DeviceState.Unknown, capture["PRODUCT"].Value, capture["MODEL"].Value, capture["DEVICE"].Value, transID, ip, port));
                                        else
                                            deviceList.Add(new DeviceInfo(DeviceMode.ADB, capture["SERIAL"].Value, Enum.TryParse(capture["STATE"].Value, true, out DeviceState deviceState) ? deviceState : DeviceState.Unknown, capture["PRODUCT"].Value, capture["MODEL"].Value, capture["DEVICE"].Value, transID));
                                    }
                                }

                                // Diff, events and cache rebuild all happen inside this lock, so
                                // subscriber handlers run while it is held.
                                lock (syncCheck) {
                                    // Find any new items and any state changes
                                    for (i = 0; i < deviceList.Count; i++) {
                                        // A serial not in the cache counts as added; a cached
                                        // serial whose State differs counts as changed. Other
                                        // fields are not compared, so a change in model alone
                                        // raises nothing.
                                        if (!_check.ContainsKey(deviceList[i].Serial)) {
                                            added.Add(deviceList[i]);
                                            ADB.Update(deviceList[i]);
                                        }
                                        else if (_check[deviceList[i].Serial].State != deviceList[i].State) {
                                            updated.Add(deviceList[i]);
                                            ADB.Update(deviceList[i]);
                                        }
                                    }

                                    // Find removed devices
                                    foreach (var d in _check) {
                                        // Reset for each cached entry; the inner search is linear
                                        // over this scan's list.
                                        found = false;
                                        for (i = 0; i < deviceList.Count; i++) {
                                            if (d.Value.Serial == deviceList[i].Serial) {
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (!found) {
                                            // A vanished device is reported as a copy with State
                                            // Offline, keeping the cached product, model, device,
                                            // transport ID and endpoint.
                                            item = new DeviceInfo(DeviceMode.ADB, d.Value.Serial, DeviceState.Offline, d.Value.Product, d.Value.Model, d.Value.Device, d.Value.TransportID, d.Value.IP!, d.Value.Port);
                                            removed.Add(item);
                                            ADB.Update(item);
                                        }
                                    }

                                    // Raise added event
                                    if (added.Count > 0) {
                                        // Events fire in the order added, changed, removed, each
                                        // with an array snapshot, so clearing the list afterwards
                                        // does not touch what handlers received.
                                        _added?.Invoke(this, new MonitorAddedEventArgs(Mode, added.ToArray()));
                                        added.Clear();
                                    }

                                    // Raise changed event
                                    if (updated.Count > 0) {
                                        _changed?.Invoke(this, new MonitorChangedEventArgs(Mode, updated.ToArray()));
                                        updated.Clear();
                                    }

                                    // Raise removed event
                                    if (removed.Count > 0) {
                                        _removed?.Invoke(this, new MonitorRemovedEventArgs(Mode, removed.ToArray()));
                                        removed.Clear();
                                    }

                                    // Save found devices for future restore reset
                                    _check.Clear();
                                    // The cache is rebuilt from this scan alone, so the next pass
                                    // compares against it; Add requires each serial in one scan to
                                    // be distinct.
                                    for (i = 0; i < deviceList.Count; i++)
                                        _check.Add(deviceList[i].Serial, deviceList[i]);
                                }
                            }
                            // No devices located finalize all connected devices
                            else {
                                // No device lines means every cached device is reported removed as
                                // Offline, and then the cache is emptied.
                                lock (syncCheck) {
                                    foreach (var d in _check) {
                                        item = new DeviceInfo(DeviceMode.ADB, d.Value.Serial, DeviceState.Offline, d.Value.Product, d.Value.Model, d.Value.Device, d.Value.TransportID, d.Value.IP!, d.Value.Port);
                                        removed.Add(item);
                                        ADB.Update(item);
                                    }
                                    // Raise removed event
                                    if (removed.Count > 0) {
                                        _removed?.Invoke(this, new MonitorRemovedEventArgs(Mode, removed.ToArray()));
                                        removed.Clear();
                                    }
                                    // Hard reset
                                    _check.Clear();
                                }
                            }

                            // Blocking - allow of forced scans; a list the server has already
                            // sent is read at once, so the monitor does not fall behind the server.
                            if (!_ch.DataAvailable)
                                _wait.WaitOne(Interval);
                        } catch (System.IO.IOException) {
                            // An IO or socket failure ends the loop and falls through to the final
                            // removal pass below.
                            break;
                        } catch (System.Net.Sockets.SocketException) {
                            break;
                        } catch (ObjectDisposedException) {
                            // Close disposed the channel's stream before the loop asked it for data.
                            break;
                        }
                    }
                }
            }

            // If monitor stopped and there are devices remaining we have lost connection completely therefore finalize
            if (_check.Count > 0) {
                // Devices still cached when the loop ends are reported as Offline removals, so
                // subscribers see them leave when the connection is lost.
                foreach (var check in _check) {
                    item = new DeviceInfo(DeviceMode.ADB, check.Value.Serial, DeviceState.Offline, check.Value.Product, check.Value.Model, check.Value.Device, check.Value.TransportID, check.Value.IP!, check.Value.Port);
                    removed.Add(item);
                    ADB.Update(item);
                }

                // Raise removed event
                if (removed.Count > 0) {
                    _removed?.Invoke(this, new MonitorRemovedEventArgs(Mode, removed.ToArray()));
                    removed.Clear();
                }
                // Hard reset
                _check.Clear();
            }

            // Release channel reference and invoke stopped event (if given)
            _ch = null;

            // Raised after _ch is set to null, so IsStarted reads false inside Stopped handlers.
            _stopped?.Invoke(this, EventArgs.Empty);
        }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);

        // Returns true once the task is scheduled, whether or not the channel later opens.
        return true;
    }

    /// <summary>Closes/Terminates the monitor thread.</summary>
    /// <param name="resetEvents">A flag whether to clear all added events to this monitor.</param>
    /// <returns>Returns <c>true</c> if monitor thread is terminated and disconnected from the connection; otherwise <c>false</c>.</returns>
    public bool Close(bool resetEvents = false) {
        // Only a running monitor is shut down; otherwise this returns false and changes nothing.
        if (IsStarted) {
            // Release lock
            _wait.Set();
            // Closing the channel makes IsConnected false, so the loop condition fails on its next
            // check.
            _ch?.Close();
            lock (syncCheck) {
                _check.Clear();
            }
            // Dropping the subscribers here includes Stopped, so handlers removed this way are not
            // called when the task finishes.
            if (resetEvents) {
                _added = null;
                _changed = null;
                _removed = null;
                _started = null;
                _stopped = null;
            }
            // Returns as soon as shutdown is signalled, without waiting for the task to finish.
            return true;
        }
        return false;
    }

    /// <summary>Event triggered when <see cref="DeviceInfo"/>(s) is/are added to the list of ADB devices.</summary>
    public event MonitorAddedEventHandler? Added {
        // Explicit accessors over the private backing fields let Close null all subscribers at
        // once.
        add => _added += value;
        remove {
            if (_added is not null) _added -= value;
        }
    }

    /// <summary>Event triggered when one or more Device(s) has/have changed. A Device tuple states are different in this check to the tuple(s) previously found.</summary>
    public event MonitorChangedEventHandler? Changed {
        add => _changed += value;
        remove {
            if (_changed is not null) _changed -= value;
        }
    }

    /// <summary>Event triggered when <see cref="DeviceInfo"/>(s) is/are removed from the list of ADB devices.</summary>
    public event MonitorRemovedEventHandler? Removed {
        add => _removed += value;
        remove {
            if (_removed is not null) _removed -= value;
        }
    }

    /// <summary>Event triggered when the monitor has been started.</summary>
    public event MonitorStartedEventHandler? Started {
        add => _started += value;
        remove {
            if (_started is not null) _started -= value;
        }
    }

    /// <summary>Event triggered when the monitor has been stopped.</summary>
    public event MonitorStoppedEventHandler? Stopped {
        add => _stopped += value;
        remove {
            if (_stopped is not null) _stopped -= value;
        }
    }
}
