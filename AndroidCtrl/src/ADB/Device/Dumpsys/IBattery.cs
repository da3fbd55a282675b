namespace AndroidCtrl.ADB.Device.Dumpsys;

/// <summary>Represents the parsed data from the results of commands 1.) adb shell dumpsys battery; or 2.) adb shell cat/sys/class/power_supply/battery/uevent. Short-circuiting is used (if result 1.) is available return result 1., otherwise continue to build with results 2.).</summary>
public interface IBattery {
    /// <summary>Gets a flag whether AC power is connected.</summary>
    bool AC { get; }

    /// <summary>Gets a flag whether USB power is connected.</summary>
    bool USB { get; }

    /// <summary>Gets a flag whether wireless power is connected.</summary>
    bool Wireless { get; }

    /// <summary>Gets the battery status.</summary>
    int Status { get; }

    /// <summary>Gets the battery health.</summary>
    int Health { get; }

    /// <summary>Gets a flag whether a battery is present.</summary>
    bool Present { get; }

    /// <summary>Gets the battery level.</summary>
    int Level { get; }

    /// <summary>Gets the battery scale.</summary>
    int Scale { get; }

    /// <summary>Gets the battery voltage.</summary>
    double Voltage { get; }

    /// <summary>Gets the battery current.</summary>
    double Current { get; }

    /// <summary>Gets the battery temperature.</summary>
    int Temperature { get; }

    /// <summary>Gets the battery technology.</summary>
    string Technology { get; }
}
