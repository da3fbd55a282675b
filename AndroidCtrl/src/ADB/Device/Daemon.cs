using System.Globalization;
using AndroidCtrl.ADB.Device.IO;

namespace AndroidCtrl.ADB.Device;

/// <summary>
/// A class to handle android device adb daemon.
/// </summary>
public sealed class Daemon
{
    private readonly IADBClient _adb;
        
    internal Daemon(IADBClient adb)
    {
        _adb = adb;
    }

    /// <summary>
    /// A path to the adbd binary. 
    /// </summary>
    public string BinaryPath { get; set; } = "/sbin/adbd";

    /// <summary>
    /// Gets a bool value that indicates if ADB is root..
    /// </summary>
    public bool IsRoot
    {
        get
        {
            var output = _adb.ShellCmd("ps adbd");

            if (output.Any())
                return output.Any(l => l.Contains(BinaryPath, StringComparison.Ordinal) && l.Trim().Split(' ')[0] == "root");

            return false;
        }
    }

    /// <summary>
    /// Restart adb.
    /// </summary>
    /// <param name="port">the port to set. default value is 0, use zero to disable adb TCP, and -1 to enable adb TCP.</param>
    /// <returns>true if the given command ir rexecuted without errors, otherwise false.</returns>
    public bool Restart(int port = 0)
    {
        if ((port >= 0 || port == -1) && _adb.Device.BuildProperties.Set("service.adb.tcp.port", port.ToString(NumberFormatInfo.InvariantInfo)))
        {
            _adb.ShellCmd("setprop ctl.restart adbd");

            return true;
        }
        return false;
    }

    /// <summary>
    /// Root adb.
    /// </summary>
    /// <returns>true if the given command ir rexecuted without errors, otherwise false.</returns>
    public bool Root()
    {
        return (!IsRoot &&
            _adb.Device.Su.Exists &&
            _adb.Device.BuildProperties.Set("service.adb.root", "1") &&
            Restart());
    }

    /// <summary>
    /// Stop adb.
    /// </summary>
    /// <returns>Any output from the shell will be returned.</returns>
    public IEnumerable<string> Stop()
    {
        return _adb.ShellCmd("stop adbd");
    }

    /// <summary>
    /// UnRoot adb.
    /// </summary>
    /// <returns>true if the given command ir rexecuted without errors, otherwise false.</returns>
    public bool UnRoot()
    {
        return (IsRoot &&
           _adb.Device.Su.Exists &&
           _adb.Device.BuildProperties.Set("service.adb.root", "0") &&
           Restart());
    }

    /// <summary>
    /// Change /system/build.prop properties to make adb root.
    /// </summary>
    /// <returns>true if the given command ir rexecuted without errors, otherwise false.</returns>
    public bool AddBuildPropEntries()
    {
        if (_adb.Device.IO.Mount.RootRW())
        {
            AFileInfo file = _adb.Device.IO.FileInfo("/system/build.prop");
            if (file.Exists && file.Append(new[] { "#", "# adbd settings", "#" }))
            {
                if (string.IsNullOrEmpty(_adb.Device.BuildProperties.Get("ro.adb.secure")))
                    file.Append("ro.adb.secure=1");
                if (string.IsNullOrEmpty(_adb.Device.BuildProperties.Get("service.adb.root")))
                    file.Append("service.adb.root=0");
                if (string.IsNullOrEmpty(_adb.Device.BuildProperties.Get("service.adb.tcp.port")))
                    file.Append("service.adb.tcp.port=-1");

                _adb.Device.IO.Mount.RootRO();
                return true;
            }
            _adb.Device.IO.Mount.RootRO();

        }
        return false;
    }
}
