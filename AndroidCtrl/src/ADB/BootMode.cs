using System.ComponentModel.DataAnnotations;

namespace AndroidCtrl.ADB;

/// <summary>Defines constants for specifying the type of boot mode during boot-up.</summary>
/// <remarks>
/// <see href="https://cs.android.com/android/platform/superproject/+/master:system/core/adb/daemon/usb.cpp;l=473-521">usb.cpp</see>
/// </remarks>
public enum BootMode {
    /// <summary>Normal bootup.</summary>
    Reboot,

    /// <summary>Reboot into bootloader.</summary>
    Bootloader,

    /// <summary>Reboot into Device Firmware Upgrade mode.</summary>
    DFU,

    /// <summary>Reboot into download mode.</summary>
    Download,

    /// <summary>Reboot into fastboot.</summary>
    [Display(Name = "fastboot")]
    Fastboot,

    /// <summary>Reboot into recovery.</summary>
    [Display(Name = "recovery")]
    Recovery,

    /// <summary>Reboot into rescue.</summary>
    [Display(Name = "rescue")]
    Rescue,

    /// <summary>Reboot into sideload.</summary>
    [Display(Name = "sideload")]
    Sideload,

    /// <summary>Reboot into sideload auto-reboot.</summary>
    SideloadAutoReboot
}
