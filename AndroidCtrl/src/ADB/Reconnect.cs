namespace AndroidCtrl.ADB;

/// <summary>Defines constants for specifying the type of connection to restart into.</summary>
/// <remarks>
/// <see href="https://cs.android.com/android/platform/superproject/+/master:system/core/adb/daemon/restart_service.cpp">restart_service.cpp</see>
/// </remarks>
public enum Reconnect {
    /// <summary>Reboot the device, and if dev is specified then reuses the previous service (usually tcp/ip) when restarting adbd.</summary>
    Offline,

    /// <summary>Reconnect from device to host. After dev exits, restart adb in host mode. This means that the host will re-connect to the device on the same port dev listened on.</summary>
    Host,

    /// <summary>Restart adb in device mode. This restores adb to its default state, where any adb host must connect to the device itself.</summary>
    Device
}
