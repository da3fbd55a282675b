using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using AndroidCtrl.ADB.Device;
using AndroidCtrl.ADB.Device.Screen;
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrl.ADB.Device.IO;
using System.Threading.Tasks;
using AndroidCtrl.ADB.Device.Manager;
using AndroidCtrl.ProcessModels;

namespace AndroidCtrl.ADB;

/// <summary>Represents an instance of a client connection to ADB/FB server or ADB socket.</summary>
public interface IADBClient : INotifyPropertyChanged {
    #region Public Properties

    /// <summary>Gets or sets the command timeout in milliseconds.</summary>
    /// <value>The command timeout in milliseconds.</value>
    /// <remarks>This is an inactivity (hang) timeout; i.e. if no data is received in this time then client connection is closed.</remarks>
    int CmdTimeout { get; set; }

    /// <summary>Gets a list of features currently active on the device.</summary>
    /// <value>Returns an enumerable list of device features.</value>
    IEnumerable<string>? Features { get; }

    /// <summary>Gets the device unique identifier for ADB.</summary>
    /// <value>The device transport ID.</value>
    /// <remarks>This is the <see cref="IDeviceInfo.Serial"/> for ADB and <see cref="IDeviceInfo.TransportID"/> for ADB Socket and Fastboot.</remarks>
    string ID { get; }

    /// <summary>Gets the device last known <see cref="DeviceState"/>.</summary>
    /// <value>Returns last <see cref="DeviceState"/> cached or if <see cref="IsBooted"/> is <c>true</c> returns current device state.</value>
    /// <remarks>This value is cached if <see cref="ADBridge.AdvancedCache"/> is <c>false</c> and <see cref="IsBooted"/> is <c>false</c> or <c>null</c>.</remarks>
    DeviceState LastState { get; }

    /// <summary>Gets a flag whether <see cref="Device.Device"/> features are enabled.</summary>
    /// <value>Returns <c>true</c> if the device has been fully booted into OS; otherwise <c>false</c>.</value>
    bool IsBooted { get; }

    /// <summary>Gets a flag whether ADB has root access.</summary>
    /// <value>Returns <c>true</c> if ADB has root access otherwise <c>false</c>.</value>
    bool IsRoot { get; }

    /// <summary>Gets or sets a flag to determine whether to use BusyBox.</summary>
    /// <value>Returns <c>true</c> to enable use of BusyBox <c>false</c> otherwise.</value>
    bool UseBusyBox { get; set; }

    /// <summary>Gets or sets a flag whether to use root to run sudo commands.</summary>
    /// <value>Gets <c>true</c> to run commands with sudo/superuser; otherwise <c>false</c> to run commands as normal user.</value>
    bool UseSu { get; set; }

    /// <summary>Gets the version ID of ADB supplied by the device.</summary>
    /// <value>The version ID of ADB.</value>
    uint Version { get; }
    #endregion

    #region Classes
    /// <summary>Gets a base class to query/set device services and properties.</summary>
    /// <remarks>Requires:
    /// <para>-o <see cref="Transport.Any"/> is required for shell commands.</para>
    /// </remarks>
    /// <value>Returns a <see cref="Device.Device"/> instance.</value>
    /// <exception cref="System.ComponentModel.Win32Exception">Failed to start process.</exception>
    Device.Device Device { get; }
    #endregion

    #region Public Methods
    #region ADB Service Creator
    /// <summary>Returns a <see cref="IChannel"/> instance connected to ADB server.</summary>
    /// <returns>A <see cref="IChannel"/> instance connected to ADB server.</returns>
    IChannel? GetChannel();

    /// <summary>Returns a <see cref="IChannel"/> instance connected to ADB server.</summary>
    /// <param name="timeout">The number of milliseconds to wait before the initial response.</param>
    /// <returns>A <see cref="IChannel"/> instance connected to ADB server.</returns>
    IChannel? GetChannel(int timeout);

    /// <summary>Returns a <see cref="IFramebuffer"/> instance connected to ADB server.</summary>
    /// <returns>A <see cref="IFramebuffer"/> instance.</returns>
    IFramebuffer? GetFramebuffer();

    /// <summary>Returns a <see cref="IShell"/> instance connected to ADB server.</summary>
    /// <returns>A <see cref="IShell"/> instance.</returns>
    IShell? GetShell();
    #endregion
    #endregion
    #region From ADBDevice
    /// <summary>Backs up device /data partition to a .backup local file.</summary>
    /// <param name="localPath">The local path specifying the local path (file or folder) to save .backup file or folder containing .backup files.</param>
    /// <param name="args">Arguments.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully completed backup, otherwise a <c>false</c>.</returns>
    bool Backup(string localPath, string args, CancellationToken cancellationToken = default);

    /// <summary>Backs up device /data partition to a .backup local file.</summary>
    /// <param name="localPath">The local path specifying the local path (file or folder) to save .backup file or folder containing .backup files.</param>
    /// <param name="args">Arguments.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully completed backup, otherwise a <c>false</c>.</returns>
    Task<bool> BackupAsync(string localPath, string args, CancellationToken cancellationToken = default);

    /// <summary>Dumps bugreport to standard output.</summary>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? BugReport();

    /// <summary>Dumps a bugreport to a file as bugreport.zip.</summary>
    /// <param name="remotePath">The remote path where to save bugreport.zip on device, the default is "/data/local/tmp" unless remote path exists and a file/dir exists with same name as default.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? BugReport(string remotePath);

    /// <summary>Copy a file or folder from one device to another.</summary>
    /// <param name="sourcePath">The remote path on current device to source file or folder.</param>
    /// <param name="device">A floating device instance where to send the <paramref name="sourcePath"/>.</param>
    /// <param name="destPath">The remote path on floating device where to save copied file or folder.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully completed copying file/folder to another device, otherwise a <c>false</c>.</returns>
    bool Copy(string sourcePath, IDeviceInfo device, string destPath, CancellationToken cancellationToken = default);

    /// <summary>Copy a file or folder from one device to another.</summary>
    /// <param name="sourcePath">The remote path on current device to source file or folder.</param>
    /// <param name="device">A floating device instance where to send the <paramref name="sourcePath"/>.</param>
    /// <param name="destPath">The remote path on floating device where to save copied file or folder.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully completed copying file/folder to another device, otherwise a <c>false</c>.</returns>
    bool Copy(string sourcePath, IDeviceInfo device, string destPath, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Copy a file or folder from one device to another.</summary>
    /// <param name="sourcePath">The remote path on current device to source file or folder.</param>
    /// <param name="device">A floating device instance where to send the <paramref name="sourcePath"/>.</param>
    /// <param name="destPath">The remote path on floating device where to save copied file or folder.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully completed copying file/folder to another device, otherwise a <c>false</c>.</returns>
    Task<bool> CopyAsync(string sourcePath, IDeviceInfo device, string destPath, CancellationToken cancellationToken = default);

    /// <summary>Copy a file or folder from one device to another.</summary>
    /// <param name="sourcePath">The remote path on current device to source file or folder.</param>
    /// <param name="device">A floating device instance where to send the <paramref name="sourcePath"/>.</param>
    /// <param name="destPath">The remote path on floating device where to save copied file or folder.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully completed copying file/folder to another device, otherwise a <c>false</c>.</returns>
    Task<bool> CopyAsync(string sourcePath, IDeviceInfo device, string destPath, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Executes a Emu command on the device.</summary>
    /// <param name="cmd">The adb Emu command to run.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? Emu(string cmd, int timeout = 0);

    /// <summary>Executes a Emu command on the device.</summary>
    /// <param name="cmd">The adb Emu command to run.</param>
    /// <param name="responseEventHandler">An <see cref="ProcessResponseEventHandler"/> object to raise event when binary data is received.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? Emu(string cmd, ProcessResponseEventHandler responseEventHandler, int timeout = 0);

    /// <summary>Removes all forward socket connections.</summary>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? Forward(string args);

    /// <summary>Forwards socket connections from the local to the remote end.</summary>
    /// <param name="localPortType">Local port type.</param>
    /// <param name="localPort">Local port, set <c>null</c> to remove forward specified by remote port if <paramref name="remotePort"/> is not <c>null</c>.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output line; otherwise empty.</returns>
    IEnumerable<string>? Forward(string args, FRPortType localPortType, string? localPort);

    /// <summary>Forwards socket connections from the local to the remote end.</summary>
    /// <param name="localPortType">Local port type.</param>
    /// <param name="localPort">Local port.</param>
    /// <param name="remotePortType">Remote port type.</param>
    /// <param name="remotePort">Remote port.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? Forward(FRPortType localPortType, string localPort, FRPortType remotePortType, string? remotePort);

    /// <summary>Forwards socket connections from the local to the remote end.</summary>
    /// <param name="localPortType">Local port type.</param>
    /// <param name="localPort">Local port.</param>
    /// <param name="remotePortType">Remote port type.</param>
    /// <param name="remotePort">Remote port, set <c>null</c> to remove forward specified by local port.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? Forward(string args, FRPortType localPortType, string localPort, FRPortType remotePortType, string? remotePort);

    /// <summary>Gets the device DevPath. The driver's DevPath value. This entry is read-only.</summary>
    /// <returns>Returns a non-empty string of the driver's DevPath information; otherwise empty string.</returns>
    string GetDevPath();

    /// <summary>Gets the device serial number.</summary>
    /// <returns>Returns a non-empty string of the device serial; otherwise empty string.</returns>
    string GetSerial();

    /// <summary>Gets the device connection state.</summary>
    /// <returns>Returns a <see cref="DeviceState"/> value indicating device state; otherwise <see cref="DeviceState.Unknown"/>.</returns>
    DeviceState GetState();

    /// <summary>Gets the device connection transport.</summary>
    /// <returns>Returns a <see cref="Transport"/> value indicating device transport; otherwise <see cref="Transport.None"/>.</returns>
    Transport GetTransport();

    /// <summary>Install <c>.apk</c>/<c>.adb</c> located on host PC onto connected device.</summary>
    /// <param name="localPath">The package <c>.apk</c>/<c>.adb</c> location on the host PC.</param>
    /// <param name="args">Arguments.</param>
    /// <returns><c>true</c> if successfully installed; otherwise <c>false</c>.</returns>
    bool Install(string localPath, PackageInstallArgs args = PackageInstallArgs.None);

    /// <summary>Install <c>.apk</c>/<c>.adb</c> located on host PC onto connected device.</summary>
    /// <param name="localPath">The package <c>.apk</c>/<c>.adb</c> location on the host PC.</param>
    /// <param name="args">Arguments.</param>
    /// <returns><c>true</c> if successfully installed; otherwise <c>false</c>.</returns>
    Task<bool> InstallAsync(string localPath, PackageInstallArgs args = PackageInstallArgs.None);

    /// <summary>Install multiple <c>.apk</c>/<c>.adb</c> located on host PC onto connected device.</summary>
    /// <param name="localPaths">The list of package <c>.apk</c>/<c>.adb</c> location(s) on the host PC.</param>
    /// <param name="args">Arguments.</param>
    /// <returns><c>true</c> if successfully installed; otherwise <c>false</c>.</returns>
    bool InstallMultiple(IEnumerable<string> localPaths, PackageInstallArgs args = PackageInstallArgs.None);

    /// <summary>Install multiple <c>.apk</c>/<c>.adb</c> located on host PC onto connected device.</summary>
    /// <param name="localPaths">The list of package <c>.apk</c>/<c>.adb</c> location(s) on the host PC.</param>
    /// <param name="args">Arguments.</param>
    /// <returns><c>true</c> if successfully installed; otherwise <c>false</c>.</returns>
    Task<bool> InstallMultipleAsync(IEnumerable<string> localPaths, PackageInstallArgs args = PackageInstallArgs.None);

    /// <summary>Install multiple packages <c>.apk</c>/<c>.adb</c>(s) located on host PC onto connected device.</summary>
    /// <param name="localPaths">The list of package <c>.apk</c>/<c>.adb</c> location(s) on the host PC.</param>
    /// <param name="args">Arguments.</param>
    /// <returns><c>true</c> if successfully installed; otherwise <c>false</c>.</returns>
    bool InstallMultiPackage(IEnumerable<string[]> localPaths, PackageInstallArgs args = PackageInstallArgs.None);

    /// <summary>Install multiple packages <c>.apk</c>/<c>.adb</c>(s) located on host PC onto connected device.</summary>
    /// <param name="localPaths">The list of package <c>.apk</c>/<c>.adb</c> location(s) on the host PC.</param>
    /// <param name="args">Arguments.</param>
    /// <returns><c>true</c> if successfully installed; otherwise <c>false</c>.</returns>
    Task<bool> InstallMultiPackageAsync(IEnumerable<string[]> localPaths, PackageInstallArgs args = PackageInstallArgs.None);

    /// <summary>List PIDs of processes hosting a JDWP transport.</summary>
    /// <param name="track">Track JDWP list.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? JDWP(bool track = false, CancellationToken cancellationToken = default);

    /// <summary>Copy file/dir from device.</summary>
    /// <param name="remotePath">The file/dir device path.</param>
    /// <param name="localPath">The file/dir local path.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully downloaded; otherwise <c>false</c>.</returns>
    bool Pull(string remotePath, string localPath, CancellationToken cancellationToken = default);

    /// <summary>Copy file/dir from device.</summary>
    /// <param name="remotePath">The file/dir device path.</param>
    /// <param name="localPath">The file/dir local path.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully downloaded; otherwise <c>false</c>.</returns>
    bool Pull(string remotePath, string localPath, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Copy file/dir from device.</summary>
    /// <param name="remotePath">The file/dir device path.</param>
    /// <param name="localPath">The file/dir local path.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully downloaded; otherwise <c>false</c>.</returns>
    Task<bool> PullAsync(string remotePath, string localPath, CancellationToken cancellationToken = default);

    /// <summary>Copy file/dir from device.</summary>
    /// <param name="remotePath">The file/dir device path.</param>
    /// <param name="localPath">The file/dir local path.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully downloaded; otherwise <c>false</c>.</returns>
    Task<bool> PullAsync(string remotePath, string localPath, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Copy file/dir onto device.</summary>
    /// <param name="localPath">The file/dir local path.</param>
    /// <param name="remotePath">The file/dir device path.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully uploaded; otherwise <c>false</c>.</returns>
    bool Push(string localPath, string remotePath, CancellationToken cancellationToken = default);

    /// <summary>Copy file/dir onto device.</summary>
    /// <param name="localPath">The file/dir local path.</param>
    /// <param name="remotePath">The file/dir device path.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully uploaded; otherwise <c>false</c>.</returns>
    bool Push(string localPath, string remotePath, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Copy file/dir onto device.</summary>
    /// <param name="localPath">The file/dir local path.</param>
    /// <param name="remotePath">The file/dir device path.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully uploaded; otherwise <c>false</c>.</returns>
    Task<bool> PushAsync(string localPath, string remotePath, CancellationToken cancellationToken = default);

    /// <summary>Copy file/dir onto device.</summary>
    /// <param name="localPath">The file/dir local path.</param>
    /// <param name="remotePath">The file/dir device path.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully uploaded; otherwise <c>false</c>.</returns>
    Task<bool> PushAsync(string localPath, string remotePath, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Restarts adb in the specified mode.</summary>
    /// <remarks>None will reboot the device, and if dev is specified then reuses the previous service (usually tcp/ip) when restarting adbd.</remarks>
    /// <param name="mode">The re-connection mode.</param>
    /// <returns><c>true</c> if successfully restarted into specified connection mode; otherwise <c>false</c>.</returns>
    bool Reconnect(Reconnect mode);

    /// <summary>Boots device in the specified mode.</summary>
    /// <param name="mode">The boot mode.</param>
    /// <returns><c>true</c> if successfully booted into specified mode; otherwise <c>false</c>.</returns>
    bool Reboot(BootMode mode);

    /// <summary>Remounts the /system, /vendor (if present) and /oem (if present) partitions on the device read-write.</summary>
    /// <returns><c>true</c> if successfully remounted; otherwise <c>false</c>.</returns>
    bool Remount();

    /// <summary>Gets device property in rescue mode.</summary>
    /// <remarks>This uses awk to filter the output to fetch a single property (-p).</remarks>
    /// <param name="property">The property to get, <c>null</c> for all.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? RescueGetProp(string? property = null);

    /// <summary>Sideload an OTA package in rescue mode.</summary>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully installed; otherwise <c>false</c>.</returns>
    bool RescueInstall(string localPath, CancellationToken cancellationToken = default);

    /// <summary>Sideload an OTA package in rescue mode.</summary>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully installed; otherwise <c>false</c>.</returns>
    bool RescueInstall(string localPath, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Sideload an OTA package in rescue mode.</summary>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully installed; otherwise <c>false</c>.</returns>
    Task<bool> RescueInstallAsync(string localPath, CancellationToken cancellationToken = default);

    /// <summary>Sideload an OTA package in rescue mode.</summary>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully installed; otherwise <c>false</c>.</returns>
    Task<bool> RescueInstallAsync(string localPath, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Wipe a partition on device in rescue mode.</summary>
    /// <param name="partition">The partition recognized by recovery, see (shell) ls /etc/recovery.fstab.</param>
    /// <returns><c>true</c> if successfully booted, reason in LastStdError if failed; otherwise <c>false</c>.</returns>
    bool RescueWipe(string partition);

    /// <summary>Restores device /data partition from a .backup local file.</summary>
    /// <param name="localPath">The local file to use to restore.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully completed restore, otherwise a <c>false</c>.</returns>
    bool Restore(string localPath, CancellationToken cancellationToken = default);

    /// <summary>Restores device /data partition from a .backup local file.</summary>
    /// <param name="localPath">The local file to use to restore.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully completed restore, otherwise a <c>false</c>.</returns>
    Task<bool> RestoreAsync(string localPath, CancellationToken cancellationToken = default);

    /// <summary>Removes all reverse socket connections from device.</summary>
    /// <param name="args">Arguments.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? Reverse(string args);

    /// <summary>Reverses socket connections from device to local.</summary>
    /// <param name="remotePortType">Remote port type.</param>
    /// <param name="remotePort">Remote port, set <c>null</c> to remove forward specified by local port.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? Reverse(string args, FRPortType remotePortType, string? remotePort);

    /// <summary>Reverses socket connections from device to local.</summary>
    /// <param name="remotePortType">Remote port type.</param>
    /// <param name="remotePort">Remote port.</param>
    /// <param name="localPortType">Local port type.</param>
    /// <param name="localPort">Local port.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? Reverse(FRPortType remotePortType, string remotePort, FRPortType localPortType, string? localPort);

    /// <summary>Reverses socket connections from device to local.</summary>
    /// <param name="remotePortType">Remote port type.</param>
    /// <param name="remotePort">Remote port.</param>
    /// <param name="localPortType">Local port type.</param>
    /// <param name="localPort">Local port, set <c>null</c> to remove forward specified by remote port if <paramref name="remotePort"/> is not <c>null</c>.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? Reverse(string args, FRPortType remotePortType, string remotePort, FRPortType localPortType, string? localPort);

    /// <summary>Gets a flag whether ADB server has been given temp root access.</summary>
    /// <returns><c>true</c> if root access granted; otherwise <c>false</c>.</returns>
    /// <exception cref="ADBRestartException">ADB client has lost connection to device.</exception>
    bool Root();

    /// <summary>Runs Shell command on device and returns output as each line is parsed.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? ShellCmd(string cmd, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell command on device and returns output as each line is parsed.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="responseEventHandler">Returns the current line while normal output is being processed.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? ShellCmd(string cmd, ShellDataEventHandler responseEventHandler, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell command on device and returns output as each line is parsed.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? ShellCmd(string cmd, int timeout = 0);

    /// <summary>Runs Shell command on device and returns output as each line is parsed.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="Task"/> encapsulating a <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    Task<IEnumerable<string>?> ShellCmdAsync(string cmd, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell command asynchronously on device and invokes an event for each line parsed.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="shellDataEventHandler">Returns the current line while normal output is being processed.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns a <see cref="Task"/> encapsulating a <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    Task<IEnumerable<string>?> ShellCmdAsync(string cmd, ShellDataEventHandler shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell command on device and returns output as each line is parsed.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="Task"/> encapsulating a <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    Task<IEnumerable<string>?> ShellCmdAsync(string cmd, int timeout = 0);

    /// <summary>Runs Shell command on device to query last exit code.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns last exit code of the shell; otherwise <c>-1</c> if failed.</returns>
    int ShellCmdHRes(string cmd, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell command on device to query last exit code.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="responseEventHandler">Returns the current line while normal output is being processed.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns last exit code of the shell; otherwise <c>-1</c> if failed.</returns>
    int ShellCmdHRes(string cmd, ShellDataEventHandler responseEventHandler, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell command on device to query last exit code.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns last exit code of the shell; otherwise <c>-1</c> if failed.</returns>
    int ShellCmdHRes(string cmd, int timeout = 0);

    /// <summary>Runs Shell command on device to query last exit code.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns last exit code of the shell; otherwise <c>-1</c> if failed.</returns>
    Task<int> ShellCmdHResAsync(string cmd, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell command on device to query last exit code.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="shellDataEventHandler">Returns the current line while normal output is being processed.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns last exit code of the shell; otherwise <c>-1</c> if failed.</returns>
    Task<int> ShellCmdHResAsync(string cmd, ShellDataEventHandler shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell command on device to query last exit code.</summary>
    /// <param name="cmd">The adb shell command to run.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns last exit code of the shell; otherwise <c>-1</c> if failed.</returns>
    Task<int> ShellCmdHResAsync(string cmd, int timeout = 0);

    /// <summary>Runs Shell commands on device stacked and returns output as each line is parsed.</summary>
    /// <param name="cmdStack">The list of the adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until stack of commands have complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? ShellCmdStack(IEnumerable<string> cmdStack, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell commands on device stacked asynchronously and invokes an event for each line parsed.</summary>
    /// <param name="cmdStack">The list of the adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="responseEventHandler">Returns the current line.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until stack of commands have complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? ShellCmdStack(IEnumerable<string> cmdStack, ShellDataEventHandler responseEventHandler, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell commands on device stacked and returns output as each line is parsed.</summary>
    /// <param name="cmdStack">The list of the adb shell command to run.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until stack of commands have complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? ShellCmdStack(IEnumerable<string> cmdStack, int timeout = 0);

    /// <summary>Runs Shell command on device and returns output as each line is parsed.</summary>
    /// <param name="cmdStack">The adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until command has complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="Task"/> encapsulating a <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    Task<IEnumerable<string>?> ShellCmdStackAsync(IEnumerable<string> cmdStack, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell commands on device stacked asynchronously and invokes an event for each line parsed.</summary>
    /// <param name="cmdStack">The list of the adb shell command to run.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <param name="shellDataEventHandler">Returns the current line.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until stack of commands have complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="Task"/> encapsulating a <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    Task<IEnumerable<string>?> ShellCmdStackAsync(IEnumerable<string> cmdStack, ShellDataEventHandler shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0);

    /// <summary>Runs Shell commands on device stacked and returns output as each line is parsed.</summary>
    /// <param name="cmdStack">The list of the adb shell command to run.</param>
    /// <param name="timeout">The command response timeout in milliseconds to wait until stack of commands have complete; otherwise lost connection.</param>
    /// <returns>Returns <see cref="Task"/> encapsulating a <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    Task<IEnumerable<string>?> ShellCmdStackAsync(IEnumerable<string> cmdStack, int timeout = 0);

    /// <summary>Sideloads an OTA package.</summary>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully sideloaded; otherwise <c>false</c>.</returns>
    bool Sideload(string localPath, CancellationToken cancellationToken = default);

    /// <summary>Sideloads an OTA package.</summary>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="rescue">A flag whether rescue mode is running on the device.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully sideloaded; otherwise <c>false</c>.</returns>
    bool Sideload(string localPath, bool rescue, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Sideloads an OTA package.</summary>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully sideloaded; otherwise <c>false</c>.</returns>
    Task<bool> SideloadAsync(string localPath, CancellationToken cancellationToken = default);

    /// <summary>Sideloads an OTA package.</summary>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="rescue">A flag whether rescue mode is running on the device.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully sideloaded; otherwise <c>false</c>.</returns>
    Task<bool> SideloadAsync(string localPath, bool rescue, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Sideloads an OTA package in legacy '<c>ADB1</c>' protocol transfer.</summary>
    /// <remarks>
    /// <para>Instead of using <c>BE32(payload_size)</c>, it uses <c>LE32(payload_size)</c>.</para>
    /// <para>When all payloads have been transferred, the host sends zero length payload.</para>
    /// <para>To indicate a successful transfer, the client replies with ascii encoded “<c>OKAY</c>”.</para>
    /// <para>To indicate failed transfer, it replies with ascii encoded “<c>FAIL</c>”.</para>
    /// </remarks>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully sideloaded; otherwise <c>false</c>.</returns>
    bool SideloadLegacy(string localPath, CancellationToken cancellationToken = default);

    /// <summary>Sideloads an OTA package in legacy '<c>ADB1</c>' protocol transfer.</summary>
    /// <remarks>
    /// <para>Instead of using <c>BE32(payload_size)</c>, it uses <c>LE32(payload_size)</c>.</para>
    /// <para>When all payloads have been transferred, the host sends zero length payload.</para>
    /// <para>To indicate a successful transfer, the client replies with ascii encoded “<c>OKAY</c>”.</para>
    /// <para>To indicate failed transfer, it replies with ascii encoded “<c>FAIL</c>”.</para>
    /// </remarks>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully sideloaded; otherwise <c>false</c>.</returns>
    bool SideloadLegacy(string localPath, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Sideloads an OTA package in legacy '<c>ADB1</c>' protocol transfer.</summary>
    /// <remarks>
    /// <para>Instead of using <c>BE32(payload_size)</c>, it uses <c>LE32(payload_size)</c>.</para>
    /// <para>When all payloads have been transferred, the host sends zero length payload.</para>
    /// <para>To indicate a successful transfer, the client replies with ascii encoded “<c>OKAY</c>”.</para>
    /// <para>To indicate failed transfer, it replies with ascii encoded “<c>FAIL</c>”.</para>
    /// </remarks>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully sideloaded; otherwise <c>false</c>.</returns>
    Task<bool> SideloadLegacyAsync(string localPath, CancellationToken cancellationToken = default);

    /// <summary>Sideloads an OTA package in legacy '<c>ADB1</c>' protocol transfer.</summary>
    /// <remarks>
    /// <para>Instead of using <c>BE32(payload_size)</c>, it uses <c>LE32(payload_size)</c>.</para>
    /// <para>When all payloads have been transferred, the host sends zero length payload.</para>
    /// <para>To indicate a successful transfer, the client replies with ascii encoded “<c>OKAY</c>”.</para>
    /// <para>To indicate failed transfer, it replies with ascii encoded “<c>FAIL</c>”.</para>
    /// </remarks>
    /// <param name="localPath">The local path to the OTA package.</param>
    /// <param name="transferEventHandler">An <see cref="FileTransferEventHandler"/> object to raise event when file is transferring.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns><c>true</c> if successfully sideloaded; otherwise <c>false</c>.</returns>
    Task<bool> SideloadLegacyAsync(string localPath, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default);

    /// <summary>Restarts adb in TCP/IP port mode.</summary>
    /// <param name="port">The TCP/IP port number to listen for incoming ADB commands.</param>
    /// <returns><c>true</c> if successfully restarted into TCP/IP mode; otherwise <c>false</c>.</returns>
    bool TcpIp(int port);

    /// <summary>Restarts adb in TCP/IP port mode.</summary>
    /// <param name="port">The TCP/IP port number to listen for incoming ADB commands.</param>
    /// <param name="deviceID">The device ID if successful; otherwise empty.</param>
    /// <returns><c>true</c> if successfully restarted into TCP/IP mode; otherwise <c>false</c>.</returns>
    bool TcpIp(int port, out string? deviceID);

    /// <summary>Removes driver installed package from the device.</summary>
    /// <remarks>See: <see href="http://android.stackexchange.com/questions/72616/how-to-install-a-system-apk-as-non-system-using-adb">How to install a system apk as non-system using adb?</see>
    /// <para>Use <c>pm path package</c> to check if uninstalled successfully, output will be empty.</para>
    /// </remarks>
    /// <param name="package">The package name to uninstall.</param>
    /// <param name="keepData">A flag whether to store /data folder in case it is re-installed.</param>
    /// <returns><c>true</c> if successfully uninstalled; otherwise <c>false</c>.</returns>
    bool Uninstall(string package, bool keepData = false);

    /// <summary>Removes driver installed package from the device.</summary>
    /// <remarks>See: <see href="http://android.stackexchange.com/questions/72616/how-to-install-a-system-apk-as-non-system-using-adb">How to install a system apk as non-system using adb?</see>
    /// <para>Use <c>pm path package</c> to check if uninstalled successfully, output will be empty.</para>
    /// </remarks>
    /// <param name="package">The package name to uninstall.</param>
    /// <param name="keepData">A flag whether to store /data folder in case it is re-installed.</param>
    /// <returns><c>true</c> if successfully uninstalled; otherwise <c>false</c>.</returns>
    Task<bool> UninstallAsync(string package, bool keepData = false);

    /// <summary>Gets a flag whether ADB root has been restarted with needed permissions.</summary>
    /// <returns><c>true</c> if ADB is no longer root; otherwise <c>false</c>.</returns>
    bool UnRoot();

    /// <summary>Restarts adb in USB mode.</summary>
    /// <returns><c>true</c> if successfully restarted into USB mode; otherwise <c>false</c>.</returns>
    bool Usb();

    /// <summary>Restarts adb in USB mode.</summary>
    /// <param name="deviceID">The device ID if successful; otherwise empty.</param>
    /// <returns><c>true</c> if successfully restarted into USB mode; otherwise <c>false</c>.</returns>
    bool Usb(out string? deviceID);

    /// <summary>Sets DM verification mode of <c>vbmeta/vb_meta_system</c> partition.</summary>
    /// <param name="mode">The DM verification mode.</param>
    /// <returns>Returns <see cref="IEnumerable{T}"/> of <see cref="string"/> containing output lines; otherwise empty.</returns>
    IEnumerable<string>? Verity(DMVerity mode);

    /// <summary>Blocks the calling thread until device is restarted and online.</summary>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <exception cref="ADBRestartException">ADB client has lost connection to device.</exception>
    void WaitForDevice(CancellationToken cancellationToken);

    /// <summary>Blocks the calling thread until device is restarted and online.</summary>
    /// <param name="transport">The target <see cref="Transport"/>.</param>
    /// <param name="state">The target <see cref="DeviceState"/>.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <exception cref="ADBRestartException">ADB client has lost connection to device.</exception>
    void WaitFor(Transport transport, DeviceState state, CancellationToken cancellationToken);
    #endregion

    #region Public Events

    /// <summary>Event triggered when the ADB Client Factory is disposed and has lost connection.</summary>
    event ADBClientCacheReset? CacheReset;
    #endregion
}
