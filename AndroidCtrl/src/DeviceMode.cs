namespace AndroidCtrl;

/// <summary>Mode of how the client connected to a specific device.</summary>
public enum DeviceMode {
    /// <summary>Device is connected using ADB.</summary>
    ADB,

    /// <summary>Device is connected using ADB Socket (WiFi).</summary>
    ADBSocket,

    /// <summary>Device is connected using Fastboot.</summary>
    Fastboot,

    /// <summary>The mode is not known (e.g. a device given only by its address).</summary>
    Unknown
}
