namespace AndroidCtrl;

/// <summary>Represents connection state of a specific device.</summary>
public enum DeviceState : int {
    /// <summary>Device is getting authorized to start a connection with sudo.</summary>
    Authorizing = 12,

    /// <summary>Device is in bootloader mode.</summary>
    Bootloader = 4,

    /// <summary>Device is connecting with sudo.</summary>
    Connecting = 13,

    /// <summary>Device is connected to the hosting platform.</summary>
    Device = 9,

    /// <summary>Device is disconnecting with sudo.</summary>
    Disconnect = 14,

    /// <summary>Device is in download mode.</summary>
    Download = 5,

    /// <summary>Device is in fastboot mode.</summary>
    Fastboot = 6,

    /// <summary>A connection has been established between client and host.</summary>
    Host = 10,

    /// <summary>Device is not online. Reconnect the USB cable, and then restart Android Studio.</summary>
    Offline = 1,

    /// <summary>Device is online with a connection to the hosting platform.</summary>
    Online = 2,

    /// <summary>Device is in recovery mode.</summary>
    Recovery = 7,

    /// <summary>Device is in rescue mode.</summary>
    Rescue = 11,

    /// <summary>Device is in sideload mode.</summary>
    Sideload = 8,

    /// <summary>Device is not authorized. To enable debugging, reconnect, accept the fingerprint prompt, and then restart Android Studio.</summary>
    Unauthorized = 3,

    /// <summary>Device state is unknown.</summary>
    Unknown = 0
}
