namespace AndroidCtrl;

/// <summary>The active mode of the <see cref="IMonitor"/>.</summary>
public enum MonitorMode {
    /// <summary>The monitor is not running, not started.</summary>
    None,

    /// <summary>The monitor is running in binary mode and parsing connections from ADB server.</summary>
    Binary,

    /// <summary>The monitor is running in socket mode and parsing connections from ADB socket.</summary>
    Socket,

    /// <summary>The monitor is running in fastboot mode and parsing connections from FB server.</summary>
    Fastboot,
}
