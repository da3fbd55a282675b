namespace AndroidCtrl;

/// <summary>Represents an abstraction of this monitor which supports dependency injection.</summary>
public interface IMonitor {
    /// <summary>A measure of how often to check for changes in milliseconds.</summary>
    int Interval { get; set; }

    /// <summary>Gets the communciation mode the monitor uses.</summary>
    /// <value>Returns enum <see cref="MonitorMode.Binary"/> or <see cref="MonitorMode.Socket"/>.</value>
    MonitorMode Mode { get; }

    /// <summary>Gets a value indicating if the monitoring task is started.</summary>
    /// <value>Returns value <c>true</c> if the monitoring task is started; otherwise <c>false</c>.</value>
    bool IsStarted { get; }

    /// <summary>Triggers a forced scan, does not wait for interval delay.</summary>
    void ForceScan();

    /// <summary>Triggers a forced scan, does not wait for interval delay.</summary>
    /// <param name="resetCache">A flag whether to clear the cache for a full refresh of devices (<c>true</c>) or to do a cached comparison (<c>false</c>).</param>
    void ForceScan(bool resetCache);

    /// <summary>Starts the monitor from a separate thread, allowing for asynchronous detection of <see cref="DeviceInfo"/>(s) state changes.</summary>
    /// <returns>Returns <c>true</c> if threaded monitor successfully started; otherwise <c>false</c> or if already started.</returns>
    bool Start();

    /// <summary>Closes/Terminates the monitor thread.</summary>
    /// <param name="resetEvents">A flag whether to clear all added events to this monitor.</param>
    /// <returns>Returns <c>true</c> if monitor thread is terminated and disconnected from the connection; otherwise <c>false</c>.</returns>
    bool Close(bool resetEvents = false);

    /// <summary>Event triggered when <see cref="DeviceInfo"/>(s) is/are added to the list of ADB devices.</summary>
    event MonitorAddedEventHandler? Added;

    /// <summary>Event triggered when one or more Device(s) has/have changed. A Device tuple states are different in this check to the tuple(s) previously found.</summary>
    event MonitorChangedEventHandler? Changed;

    /// <summary>Event triggered when <see cref="DeviceInfo"/>(s) is/are removed from the list of ADB devices.</summary>
    event MonitorRemovedEventHandler? Removed;

    /// <summary>Event triggered when the monitor has been started.</summary>
    event MonitorStartedEventHandler? Started;

    /// <summary>Event triggered when the monitor has been stopped.</summary>
    event MonitorStoppedEventHandler? Stopped;
}
