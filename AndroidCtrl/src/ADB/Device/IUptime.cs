namespace AndroidCtrl.ADB.Device;

/// <summary>Represents the class containing uptime details about a device.</summary>
/// <remarks>
/// <para>See the source of the Activity Manager in the Android Open Source project for the method</para>
/// <para>to determine the OS uptime.</para>
/// <para>
/// <see href="https://android.googlesource.com/platform/frameworks/base/+/master/services/java/com/android/server/am/Uptime.java"/></para>
/// </remarks>
public interface IUptime {
    /// <summary>Gets the number of days the device has been up.</summary>
    int Days { get; }

    /// <summary>Gets the number of days the device has been idle.</summary>
    int IdleDays { get; }

    /// <summary>Gets the idle time.</summary>
    string IdleTime { get; }

    /// <summary>Gets the load average.</summary>
    string Load { get; }

    /// <summary>Gets the number of days the device has been asleep.</summary>
    int SleepDays { get; }

    /// <summary>Gets the sleep time.</summary>
    string SleepTime { get; }

    /// <summary>Gets the up time.</summary>
    string Time { get; }

    /// <summary>Gets the number of users.</summary>
    int Users { get; }
}
