/*
 * Adds location and battery-percentage helpers on top of the settings provider, choosing the
 * setting and its value format from the device SDK level.
 */
using AndroidCtrl.Internal;
using static System.FormattableString;

namespace AndroidCtrl.ADB.Device.Settings;

public class Settings : SettingsProvider
{
    internal Settings(IADBClient adbClient) : base(adbClient)
    {
    }

    public bool SetLocationServiceProviders(bool gpsEnabled, bool networkEnabled)
    {
        // Below SDK 29 the secure setting location_providers_allowed gets '+' or '-' per provider,
        // for example '-gps,+network'. From 29 on, location_mode gets gps as 1 plus network as 2,
        // so both enabled gives 3.
        return _adb.Device.GetSDK() < 29
            ? Set(SettingsNamespace.Secure, "location_providers_allowed", (gpsEnabled ? "+" : "-") + "gps," + (networkEnabled ? "+" : "-") + "network")
            : /*
           * 0: Disabled
           * 1: GPS Sensors Only
           * 2: Wi-Fi & Cellular Networks (Battery Saving)
           * 3: GPS with Wi-Fi or Cellular Networks (High Accuracy)
           */
            Set(SettingsNamespace.Secure, "location_mode", Invariant($"{(gpsEnabled ? 1 : 0) + (networkEnabled ? 2 : 0)}"));
    }

    public bool SetLocationModeBatterySaving()
    {
        return SetLocationServiceProviders(false, true);
    }

    public bool SetLocationModeHighAccuracy()
    {
        return SetLocationServiceProviders(true, true);
    }

    public bool SetLocationModeOff()
    {
        return SetLocationServiceProviders(false, false);
    }

    public bool SetStatusBarBatteryPercentageVisibility(bool enabled)
    {
        // Stored in the system namespace as 1 or 0.
        return Insert(SettingsNamespace.System, "status_bar_show_battery_percent", enabled ? 1 : 0);
    }
}
