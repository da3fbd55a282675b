/*
 * Implements the device operations of an ADB client for one device id on top of abstract
 * primitives that derived classes supply: Features, GetChannel, GetShell, WaitFor and SetOffline.
 * Most operations open a fresh channel with a service string, stream file data in fixed-size
 * chunks, read one reply and judge it by a text prefix or by an 8-byte marker. Shell commands run
 * through a fresh IShell and collect its output lines through the shell's events. Reboot, Root,
 * UnRoot, Usb and TcpIp call SetOffline(true) once the device accepts the switch. CmdTimeout,
 * UseSu, UseBusyBox and LastState each sit behind their own lock, and changing LastState or UseSu
 * raises CacheReset.
 */
using AndroidCtrl.ADB.Device;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.ADB.Device.Manager;
using AndroidCtrl.ADB.Device.Screen;
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrl.Internal;
using AndroidCtrl.ProcessModels;
using AndroidCtrl.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static System.FormattableString;

namespace AndroidCtrl.ADB.Shares;

/// <summary>
/// Abstract type to represent an ADB client instance.
/// </summary>
public abstract class ADBClientBase : INotify, IADBClient
{
	#region fields

	/// <summary>
	/// Chunk size in bytes (65536) for the file-streaming buffers. In Sideload it is also the block
	/// size sent to the device and the factor that turns a requested block number into a byte
	/// offset.
	/// </summary>
	private const int CMAX = 65536;

	/// <summary>
	/// Buffer size (8192) for short text replies and for the line-based readers JDWP, RescueGetProp
	/// and Verity.
	/// </summary>
	private const int DMAX = 8192;

	/// <summary>
	/// Number of zero bytes that Restore writes after the archive, since a fresh byte array is all
	/// zeros.
	/// </summary>
	private const int EOD = 1024;

	/// <summary>
	/// 8-byte value, read little-endian, that makes Sideload report success and RescueWipe return
	/// true.
	/// </summary>
	private const UInt64 SE_DONE = 0x45_4E_4F_44_45_4E_4F_44;

	/// <summary>
	/// 8-byte value, read little-endian, that makes Sideload leave its block loop and report an
	/// error.
	/// </summary>
	private const UInt64 SE_FAIL = 0x4C_49_41_46_4C_49_41_46;

	/// <summary>
	/// Backing delegate for CacheReset. The LastState setter raises it on a real change, and the
	/// UseSu setter raises it on any change request.
	/// </summary>
	private event ADBClientCacheReset? _cacheReset;

	/// <summary>
	/// Used by every shell method called with timeout 0. Until a caller sets it, those methods pass
	/// -1 to the shell's WaitForExit.
	/// </summary>
	private int _cmdTimeout = -1;
	private bool _useSu;
	private bool _useBusyBox;

	/// <summary>
	/// Last known device state. Only the internal LastState setter writes it.
	/// </summary>
	private DeviceState _lastState;
	/// <summary>
	/// Created on the first read of the Device property and reused after that.
	/// </summary>
	private Device.Device? _device;

	/// <summary>
	/// Each setting has its own lock object, so reading one property never waits on a write to
	/// another.
	/// </summary>
	private readonly object syncCmdTimeout = new();
	private readonly object syncDevice = new();
	private readonly object syncDeviceState = new();
	private readonly object syncUseBusyBox = new();
	private readonly object syncUseSu = new();
	#endregion fields

	#region constructors

	/// <summary>
	/// Initializes the ADBClient with the informations required to connect to it.
	/// </summary>
	/// <param name="id">The device id used for the ADB connection.</param>
	/// <exception cref="ArgumentNullException">When <paramref name="id"/> is null or empty.</exception>
	internal ADBClientBase(string id)
	{
		ID = id ?? throw ExFactory.ArgumentNullOrEmpty(nameof(id), typeof(string));
	}

	/// <summary>
	/// Finalizer
	/// </summary>
	~ADBClientBase()
	{
		// Clears the Device reference and every CacheReset subscriber.
		_device = null;
		_cacheReset = null;
	}

	#endregion constructors

	#region events

	/// <inheritdoc/>
	public event ADBClientCacheReset? CacheReset
	{
		add
		{
			// The add accessor takes no lock. Concurrent subscriptions rely only on the
			// compiler-generated delegate combine.
			_cacheReset += value;
		}
		remove
		{
			if (_cacheReset != null)
			{
				_cacheReset -= value;
			}
		}
	}

	#endregion events

	#region properties

	/// <inheritdoc/>
	public abstract IEnumerable<string> Features { get; }

	/// <inheritdoc/>
	public int CmdTimeout
	{
		get
		{
			// PropertyChanged is raised only when the value really changes. It is raised while the
			// lock is still held, so a handler runs before another thread can store a newer
			// timeout.
			lock (syncCmdTimeout)
			{
				return _cmdTimeout;
			}
		}
		set
		{
			lock (syncCmdTimeout)
			{
				if (_cmdTimeout != value)
				{
					_cmdTimeout = value;
					OnPropertyChanged(nameof(CmdTimeout));
				}
			}
		}
	}

	/// <inheritdoc/>
	public string ID { get; }

	public virtual DeviceState LastState
	{
		get
		{
			lock (syncDeviceState)
			{
				return _lastState;
			}
		}
		// Only library code can set the state. On a real change, CacheReset fires first and then
		// PropertyChanged, both inside the lock. Setting the same state again raises neither
		// event.
		internal set
		{
			lock (syncDeviceState)
			{
				if (_lastState != value)
				{
					_lastState = value;

					//ResetCache
					_cacheReset?.Invoke(this, EventArgs.Empty);
					OnPropertyChanged(nameof(LastState));
				}
			}
		}
	}

	/// <inheritdoc/>
	public abstract uint Version { get; }

	/// <inheritdoc/>
	public bool IsBooted
	{
		get
		{
			// Runs getprop on every read with timeout 0, which means CmdTimeout. Nothing is
			// cached.
			var res = ShellCmd("getprop sys.boot_completed");
			// Only the last output line counts, and it must be "1" after trimming. An empty
			// result, from a failed, timed-out or cancelled shell, gives false.
			return res.Any() && ((res.Reverse().First()).Trim() == "1");
		}
	}

	/// <inheritdoc/>
	public bool IsRoot
	{
		get
		{
			// Runs id -u with a fixed 5000 ms timeout on every read, independent of CmdTimeout.
			var res = ShellCmd("id -u", 5000);
			// The last line must start, after optional whitespace, either with "uid=0" followed
			// later by "gid=0", or with "0". Case is ignored. Example: "0" gives true and "2000"
			// gives false.
			return res.Any() && Regex.IsMatch((res.Reverse().First()).Trim(), @"^\s{0,}(uid=0.*gid=0|0).*", RegexOptions.IgnoreCase);
		}
	}

	/// <inheritdoc/>
	public bool UseBusyBox
	{
		get
		{
			lock (syncUseBusyBox)
			{
				return _useBusyBox;
			}
		}
		set
		{
			lock (syncUseBusyBox)
			{
				if (_useBusyBox != value)
				{
					// The stored flag is true only when value is true and BusyBox exists on the
					// device. The '&' operator evaluates Device.BusyBox.Exists even when value is
					// false. The comparison is made against the requested value, so asking for
					// true on a device without BusyBox stores false and still raises
					// PropertyChanged.
					_useBusyBox = Device.BusyBox.Exists & value;
					OnPropertyChanged(nameof(UseBusyBox));
				}
			}
		}
	}

	/// <inheritdoc/>
	public bool UseSu
	{
		get
		{
			lock (syncUseSu)
			{
				return _useSu;
			}
		}
		set
		{
			lock (syncUseSu)
			{
				if (_useSu != value)
				{
					//ResetCache
					_cacheReset?.Invoke(this, EventArgs.Empty);

					_useSu = Device.Su.Exists & value;

					OnPropertyChanged(nameof(UseSu));
				}
			}
		}
	}

	/// <inheritdoc />
	public Device.Device Device
	{
		get
		{
			lock (syncDevice)
			{
				// The Device wrapper is built on first access around this client, under the lock,
				// so two threads cannot create two wrappers.
				return _device ??= new Device.Device(this);
			}
		}
	}

	#endregion properties

	#region methods

	/// <inheritdoc/>
	public bool Backup(string localPath, string args, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		if (string.IsNullOrEmpty(args))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(args), typeof(string));
		}

		// The arguments are split on single spaces and each piece goes through ToolBox.Quote
		// before they are joined back into the "backup:" service string. Example: "-apk -all"
		// becomes two pieces joined by one space. Repeated spaces produce empty pieces.
		var _args = args.Split(' ');
		for (int i = 0; i < _args.Length; i++)
		{
			_args[i] = ToolBox.Quote(_args[i], 1);
		}

		var fi = new FileInfo(localPath);

		// Each backup uses its own channel, which is disposed when the method returns.
		using var channel = GetChannel(-1);
		// If the channel is null or the open is refused, the method returns false before any local
		// file is created or truncated.
		if (channel != null && channel.Open($"backup:{string.Join(' ', _args)}"))
		{
			try
			{
				Span<byte> buffer = new byte[CMAX];
				int amount;
				using FileStream stream = fi.Open(FileMode.Create, FileAccess.Write);
				// Copies data until the device ends the stream with a read of 0 or less, or until
				// cancellation is seen between two reads.
				while (!cancellationToken.IsCancellationRequested)
				{
					if ((amount = channel.Read(buffer)) <= 0)
					{
						break;
					}

					stream.Write(buffer[0..amount]);
				}
				// A cancelled backup returns false but keeps the partial file written so far. Only
				// an exception removes the file.
				return !cancellationToken.IsCancellationRequested;
			}
			catch
			{
				// Refresh is needed because this FileInfo was created before the file existed and
				// caches its state. Without the refresh, Exists could report false and the partial
				// file would stay on disk.
				fi.Refresh();
				if (fi.Exists)
				{
					fi.Delete();
				}
				throw;
			}
		}
		return false;
	}

	/// <inheritdoc/>
	public async Task<bool> BackupAsync(string localPath, string args, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		if (string.IsNullOrEmpty(args))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(args), typeof(string));
		}

		var _args = args.Split(' ');
		for (int i = 0; i < _args.Length; i++)
		{
			_args[i] = ToolBox.Quote(_args[i], 1);
		}

		var fi = new FileInfo(localPath);
		using var channel = GetChannel(-1);
		// Same service string and cleanup as Backup.
		if (channel != null && await channel.OpenAsync($"backup:{string.Join(' ', _args)}").ConfigureAwait(false))
		{
			try
			{
				Memory<byte> buffer = new byte[CMAX];
				int amount;
				using var stream = fi.Open(FileMode.Create, FileAccess.Write);
				// No token check happens between reads here; the token only reaches ReadAsync and
				// WriteAsync. When the loop ends normally, the method returns true.
				while ((amount = await channel.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
				{
					await stream.WriteAsync(buffer.Slice(0, amount), cancellationToken).ConfigureAwait(false);
				}
				return true;
			}
			catch
			{
				fi.Refresh();
				if (fi.Exists)
				{
					fi.Delete();
				}
				throw;
			}
		}
		return false;
	}

	/// <inheritdoc/>
	public IEnumerable<string> BugReport()
	{
		// The whole bugreport output is collected in memory before the method returns. The timeout
		// -1 is passed straight to the shell wait and bypasses CmdTimeout.
		return ShellCmd("bugreport", -1);
	}

	/// <inheritdoc/>
	public IEnumerable<string> BugReport(string remotePath)
	{
		if (string.IsNullOrEmpty(remotePath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
		}
		// bugreportz -v is only a probe. Any exit code other than 0, including -1 for a shell that
		// failed or timed out, returns an empty result without starting the report.
		return ShellCmdHRes("bugreportz -v", 0) != 0 ? [] : ShellCmd($"bugreportz {UPath.Quote(remotePath, 1)}", -1);
	}

	/// <inheritdoc/>
	public bool Copy(string sourcePath, IDeviceInfo device, string destPath, CancellationToken cancellationToken = default)
		=> Copy(sourcePath, device, destPath, default, cancellationToken);

	/// <inheritdoc/>
	public bool Copy(string sourcePath, IDeviceInfo device, string destPath, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
	{
		if (device == null)
		{
			throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
		}

		if (string.IsNullOrEmpty(sourcePath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(sourcePath), typeof(string));
		}

		if (string.IsNullOrEmpty(destPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(destPath), typeof(string));
		}

		// The source is looked up on this device. The target is a client for the other device,
		// obtained from a bridge created for it and disposed when the method ends.
		var afi = Device.IO.FileInfo(sourcePath);
		using var bridge = ADBridge.CreateFrom(device);
		// Throws when no bridge could be created or the bridge has no client for that device.
		var target = bridge?.Instance(device) ?? throw ExFactory.NullReferenceADBridgeNoClient();

		// The file check runs first, so a source that exists as a file is never treated as a
		// directory.
		if (afi.Exists)
		{
			//File to File OR File to Dir transfer
			if (target.Device.IO.DirectoryInfo(destPath).Exists)
			{
				// Example: source /sdcard/a.txt with destination /data/local/tmp, an existing
				// directory on the target, gives /data/local/tmp/a.txt. A destination that is not
				// an existing directory is used as the file path itself.
				destPath = UPath.Combine(destPath, afi.Name);
			}
			return afi.CopyTo(target, target.Device.IO.FileInfo(destPath), transferEventHandler, cancellationToken);
		}

		var adi = Device.IO.DirectoryInfo(sourcePath);
		// A directory source is copied into a destination directory object, and the destination
		// path is kept unchanged.
		if (adi.Exists)
		{
			//Dir to Dir transfer
			return adi.CopyTo(target, target.Device.IO.DirectoryInfo(destPath), transferEventHandler, cancellationToken);
		}

		// Reached only when the source exists neither as a file nor as a directory on this device.
		throw ExFactory.IO("The provided \"sourcePath\" couldn't be found.");
	}

	/// <inheritdoc/>
	public Task<bool> CopyAsync(string sourcePath, IDeviceInfo device, string destPath, CancellationToken cancellationToken = default)
		=> CopyAsync(sourcePath, device, destPath, default, cancellationToken);

	/// <inheritdoc/>
	public async Task<bool> CopyAsync(string sourcePath, IDeviceInfo device, string destPath, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
	{
		if (device == null)
		{
			throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
		}

		if (string.IsNullOrEmpty(sourcePath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(sourcePath), typeof(string));
		}

		if (string.IsNullOrEmpty(destPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(destPath), typeof(string));
		}

		// Same lookup order and path rules as Copy, with the transfers awaited.
		var afi = Device.IO.FileInfo(sourcePath);
		using var bridge = ADBridge.CreateFrom(device);
		var target = bridge?.Instance(device) ?? throw ExFactory.NullReferenceADBridgeNoClient();

		if (afi.Exists)
		{
			//File to File OR File to Dir transfer
			if (target.Device.IO.DirectoryInfo(destPath).Exists)
			{
				destPath = UPath.Combine(destPath, afi.Name);
			}
			return await afi.CopyToAsync(target, target.Device.IO.FileInfo(destPath), transferEventHandler, cancellationToken).ConfigureAwait(false);
		}

		var adi = Device.IO.DirectoryInfo(sourcePath);
		if (adi.Exists)
		{
			//Dir to Dir transfer
			return await adi.CopyToAsync(target, target.Device.IO.DirectoryInfo(destPath), transferEventHandler, cancellationToken).ConfigureAwait(false);
		}

		throw ExFactory.IO("The provided \"sourcePath\" couldn't be found.");
	}

	/// <inheritdoc/>
	public IEnumerable<string> Emu(string cmd, int timeout = 0)
	{
		// Passes no response handler to the abstract overload.
		return Emu(cmd, default, timeout);
	}

	/// <inheritdoc/>
	public abstract IEnumerable<string> Emu(string cmd, ProcessResponseEventHandler? responseEventHandler, int timeout = 0);

	/// <inheritdoc/>
	public IEnumerable<string> Forward(string args)
	{
		// Fills both port types with TCP and both ports with null before calling the abstract
		// overload.
		return Forward(args, FRPortType.TCP, null, FRPortType.TCP, null);
	}

	/// <inheritdoc/>
	public IEnumerable<string> Forward(string args, FRPortType localPortType, string? localPort)
	{
		// Only the remote side gets defaults here: TCP and a null port.
		return Forward(args, localPortType, localPort, FRPortType.TCP, null);
	}

	/// <inheritdoc/>
	public IEnumerable<string> Forward(FRPortType localPortType, string? localPort, FRPortType remotePortType, string? remotePort)
	{
		// The port pair is given with no extra argument text.
		return Forward(null, localPortType, localPort, remotePortType, remotePort);
	}

	/// <inheritdoc/>
	public abstract IEnumerable<string> Forward(string? args, FRPortType localPortType, string? localPort, FRPortType remotePortType, string? remotePort);

	/// <inheritdoc/>
	public bool Install(string localPath, PackageInstallArgs args = PackageInstallArgs.None)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		// The APEX feature test runs before the extension and existence checks. On a device
		// without the feature, an .apex path throws NotSupported even if the file is missing.
		if (localPath.EndsWith(".apex", StringComparison.OrdinalIgnoreCase) && !Features.Contains("apex"))
		{
			throw ExFactory.NotSupportedFeature("apex");
		}

		// Only names ending in .apk or .apex pass, compared case-insensitively.
		if (!(localPath.EndsWith(".apk", StringComparison.OrdinalIgnoreCase) || localPath.EndsWith(".apex", StringComparison.OrdinalIgnoreCase)))
		{
			throw ExFactory.Argument(nameof(localPath), "The provided path is no APK or APEX file.");
		}

		if (!File.Exists(localPath))
		{
			throw ExFactory.FileNotFound(localPath);
		}

		var fi = new FileInfo(localPath);
		// Streaming install needs the "cmd" feature and no NoStreaming flag. Otherwise the file is
		// pushed to the device and installed through the package manager.
		if (Features.Contains("cmd") && !args.IsSet(PackageInstallArgs.NoStreaming))
		{
			// The service is "abb_exec:package" when that feature exists, otherwise "exec:cmd
			// package". "-S" announces the exact byte count, and the last entry is "--apex" for
			// APEX files and null otherwise.
			var sArgs = new List<string?>
			{
				Features.Contains("abb_exec") ? "abb_exec:package" : "exec:cmd package",
				"install",
				"-S",
				fi.Length.ToString(NumberFormatInfo.InvariantInfo),
				localPath.EndsWith(".apex", StringComparison.OrdinalIgnoreCase) ? "--apex" : null
			};
			// The flags from args go in at index 2, right after "install". Example with flags
			// ["-r"] and a 1048576-byte APK: [service, "install", "-r", "-S", "1048576", null].
			sArgs.InsertRange(2, args.ToStringArray());

			using var channel = GetChannel(-1);
			if (channel != null && channel.Open(sArgs.ToArray()))
			{
				int amount;
				long count = 0;
				Span<byte> buffer = new byte[CMAX];
				using var stream = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
				// Stops once the announced byte count has been sent, or when the file read returns
				// nothing.
				while (count < stream.Length)
				{
					if ((amount = stream.Read(buffer)) <= 0)
					{
						break;
					}

					channel.Write(buffer[0..amount]);
					count += amount;
				}

				// The reply is read only after every byte has gone out; a short transfer falls
				// through to false. Success means the first reply chunk starts with "success",
				// case-insensitive.
				if (count == stream.Length && (amount = channel.Read(buffer)) > 0)
				{
					return channel.OutputEncoding.GetString(buffer[0..amount]).StartsWith("success", StringComparison.OrdinalIgnoreCase);
				}
			}
		}
		else
		{
			// The push path has no APEX support, so an .apex file reaching it throws instead of
			// being pushed.
			if (localPath.EndsWith(".apex", StringComparison.OrdinalIgnoreCase))
			{
				throw ExFactory.Argument(nameof(localPath), "The provided APEX package is not compatible with push install.");
			}

			bool res = false;
			// The APK is staged under the device temp path with its local file name.
			var tmp = Device.IO.FileInfo(UPath.Combine(UPath.GetTempPath(), fi.Name));
			if (tmp.PushFrom(fi))
			{
				// The permissions are set to 0777 before the package manager installs from the
				// staged path. A failed chmod skips the install and leaves res false.
				if (tmp.Chmod("0777"))
				{
					res = Device.Manager.PackageManager.Install(tmp.FullName, args);
				}

				// The staged copy is deleted whenever the push succeeded, whatever the chmod or
				// install result.
				tmp.Delete();
			}

			return res;
		}
		// Reached when the streaming channel can't be opened, the upload is short or the reply is
		// not success.
		return false;
	}

	/// <inheritdoc/>
	public async Task<bool> InstallAsync(string localPath, PackageInstallArgs args = PackageInstallArgs.None)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		if (localPath.EndsWith(".apex", StringComparison.OrdinalIgnoreCase) && !Features.Contains("apex"))
		{
			throw ExFactory.NotSupportedFeature("apex");
		}

		if (!(localPath.EndsWith(".apk", StringComparison.OrdinalIgnoreCase) || localPath.EndsWith(".apex", StringComparison.OrdinalIgnoreCase)))
		{
			throw ExFactory.Argument(nameof(localPath), "The provided path is no APK or APEX file.");
		}

		if (!File.Exists(localPath))
		{
			throw ExFactory.FileNotFound(localPath);
		}

		var fi = new FileInfo(localPath);
		// Same decision and argument layout as Install. The file and channel calls are awaited
		// without a token.
		if (Features.Contains("cmd") && !args.IsSet(PackageInstallArgs.NoStreaming))
		{
			var sArgs = new List<string?>
			{
				Features.Contains("abb_exec") ? "abb_exec:package" : "exec:cmd package",
				"install",
				"-S",
				fi.Length.ToString(NumberFormatInfo.InvariantInfo),
				localPath.EndsWith(".apex", StringComparison.OrdinalIgnoreCase) ? "--apex" : null
			};
			sArgs.InsertRange(2, args.ToStringArray());

			using var channel = GetChannel(-1);
			if (channel != null && await channel.OpenAsync(sArgs.ToArray()).ConfigureAwait(false))
			{
				int amount;
				long count = 0;
				Memory<byte> buffer = new byte[CMAX];
				using var stream = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
				while (count < stream.Length)
				{
					if ((amount = await stream.ReadAsync(buffer).ConfigureAwait(false)) <= 0)
					{
						break;
					}

					await channel.WriteAsync(buffer.Slice(0, amount)).ConfigureAwait(false);

					count += amount;
				}

				if (count == stream.Length && (amount = await channel.ReadAsync(buffer).ConfigureAwait(false)) > 0)
				{
					return channel.OutputEncoding.GetString(buffer.Slice(0, amount).Span).StartsWith("success", StringComparison.OrdinalIgnoreCase);
				}
			}
		}
		else
		{
			if (localPath.EndsWith(".apex", StringComparison.OrdinalIgnoreCase))
			{
				throw ExFactory.Argument(nameof(localPath), "The provided APEX package is not compatible with push install.");
			}

			bool res = false;
			// Staging, chmod, install and delete follow Install, with every step awaited.
			var tmp = Device.IO.FileInfo(UPath.Combine(UPath.GetTempPath(), fi.Name));
			if (await tmp.PushFromAsync(fi).ConfigureAwait(false))
			{
				if (await tmp.ChmodAsync("0777").ConfigureAwait(false))
				{
					res = await Device.Manager.PackageManager.InstallAsync(tmp.FullName, args).ConfigureAwait(false);
				}

				await tmp.DeleteAsync().ConfigureAwait(false);
			}

			return res;
		}
		return false;
	}

	/// <inheritdoc />
	public bool InstallMultiple(IEnumerable<string> localPaths, PackageInstallArgs args = PackageInstallArgs.None)
	{
		// Session install needs the "cmd" feature, even when NoStreaming later selects exec:pm.
		if (!Features.Contains("cmd"))
		{
			throw ExFactory.NotSupportedFeature("cmd");
		}

		if (localPaths == null || !localPaths.Any())
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPaths), typeof(IEnumerable<string>));
		}

		long size = 0;
		int amount;
		string sesId;
		List<FileInfo> pkgs = [];
		FileInfo fi;
		string srv;

		foreach (var pkg in localPaths)
		{
			fi = new FileInfo(pkg);
			// Every path must exist and end in .apk, .dm or .fsv_sig. The first invalid one throws
			// before any session is created. The lengths add up to the -S total for the session.
			if (fi.Exists && (fi.Extension.EndsWith(".apk", StringComparison.OrdinalIgnoreCase) || fi.Extension.EndsWith(".dm", StringComparison.OrdinalIgnoreCase) || fi.Extension.EndsWith(".fsv_sig", StringComparison.OrdinalIgnoreCase)))
			{
				pkgs.Add(fi);
				size += fi.Length;
			}
			else
			{
				throw ExFactory.InvalidOperation($"The provided package ({fi.Name}) has no valid format, only .apk, .dm and .fsv_sig are allowed.");
			}
		}

		Span<byte> buffer = new byte[CMAX];
		// With NoStreaming the service is "exec:pm". Otherwise it is chosen the same way as in
		// Install.
		srv = args.IsSet(PackageInstallArgs.NoStreaming) ? "exec:pm" : (Features.Contains("abb_exec") ? "abb_exec:package" : "exec:cmd package");

		using (var channel = GetChannel(-1))
		{
			// The flags go in at index 2, after "install-create" and before "-S" and the summed
			// size.
			List<string> sArgs = [srv, "install-create", "-S", size.ToString(NumberFormatInfo.InvariantInfo)];
			sArgs.InsertRange(2, args.ToStringArray());

			if (channel != null && channel.Open([.. sArgs]))
			{
				if ((amount = channel.Read(buffer)) > 0)
				{
					string res = channel.OutputEncoding.GetString(buffer[0..amount]);
					if (res.StartsWith("success", StringComparison.OrdinalIgnoreCase))
					{
						int startI;
						int endI;
						// The session id is the text between the last '[' and the last ']'.
						// Example: "Success: created install session [1234]" gives "1234". Missing
						// brackets, non-numeric text or a value of 0 or less fall through to the
						// throw.
						if ((startI = res.LastIndexOf('[') + 1) > 0)
						{
							if ((endI = res.LastIndexOf(']')) > 0)
							{
								if (long.TryParse(res[startI..endI], out var sessionId) && sessionId > 0)
								{
									sesId = sessionId.ToString(NumberFormatInfo.InvariantInfo);
									// The goto leaves the using block, so the create channel is
									// disposed before the writes start.
									goto SESSIONCREATED;
								}
							}
						}
					}
				}
			}
			// A failed create throws before the try block, so no abandon is sent; no session id is
			// known at this point.
			throw ExFactory.InvalidOperation("Failed to retrieve a session id.");
		}
		SESSIONCREATED:
		try
		{
			// Each file gets its own channel running install-write with the file's size, the
			// session id, its file name and "-" as the source.
			for (int i = 0; i < pkgs.Count; i++)
			{
				using var channel = GetChannel(-1);
				using var stream = pkgs[i].Open(FileMode.Open, FileAccess.Read, FileShare.Read);
				if (channel != null && channel.Open(srv, "install-write", "-S", stream.Length.ToString(NumberFormatInfo.InvariantInfo), sesId, pkgs[i].Name, "-"))
				{
					long count = 0;
					while (count < stream.Length)
					{
						if ((amount = stream.Read(buffer)) <= 0)
						{
							break;
						}

						channel.Write(buffer[0..amount]);
						count += amount;
					}
					if (count == stream.Length)
					{
						if ((amount = channel.Read(buffer)) > 0)
						{
							if (channel.OutputEncoding.GetString(buffer[0..amount]).StartsWith("success", StringComparison.OrdinalIgnoreCase))
							{
								// Moves on to the next file. Every other outcome throws inside the
								// try block and leads to the abandon path.
								continue;
							}
						}
					}
					throw ExFactory.IO($"Couldn't write {pkgs[i].Name} to the session ({sesId}).");
				}
				throw ExFactory.InvalidOperation($"The channel for {pkgs[i].Name} couldn't be opened.");
			}

			using (var channel = GetChannel(-1))
			{
				// The commit sends only the session id. A reply starting with "success" returns
				// true.
				if (channel != null && channel.Open(srv, "install-commit", sesId))
				{
					if ((amount = channel.Read(buffer)) > 0 && (channel.OutputEncoding.GetString(buffer[0..amount]).StartsWith("success", StringComparison.OrdinalIgnoreCase)))
					{
						return true;
					}
				}
				throw ExFactory.InvalidOperation($"The session ({sesId}) couldn't be commited.");
			}
		}
		catch (Exception e)
		{
			// Any exception from the write or commit phase abandons the session. If the abandon
			// succeeds, the original exception is rethrown unchanged. Otherwise an
			// InvalidOperationException wrapping it is thrown.
			using var channel = GetChannel(-1);
			if (channel != null && channel.Open(srv, "install-abandon", sesId))
			{
				if ((amount = channel.Read(buffer)) > 0 && (channel.OutputEncoding.GetString(buffer[0..amount]).StartsWith("success", StringComparison.OrdinalIgnoreCase)))
				{
					throw;
				}
			}
			throw ExFactory.InvalidOperation($"The session ({sesId}) couldn't be terminated.", e);
		}
	}

	/// <inheritdoc />
	public async Task<bool> InstallMultipleAsync(IEnumerable<string> localPaths, PackageInstallArgs args = PackageInstallArgs.None)
	{
		// Same three phases as InstallMultiple: create with the summed size, write each file, then
		// commit, with abandon on failure.
		if (!Features.Contains("cmd"))
		{
			throw ExFactory.NotSupportedFeature("cmd");
		}

		if (localPaths == null || !localPaths.Any())
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPaths), typeof(IEnumerable<string>));
		}

		long size = 0;
		int amount;
		string sesId;
		List<FileInfo> pkgs = [];
		FileInfo fi;
		Memory<byte> buffer = new byte[CMAX];
		string srv;

		foreach (var pkg in localPaths)
		{
			fi = new FileInfo(pkg);
			if (fi.Exists && (fi.Extension.EndsWith(".apk", StringComparison.OrdinalIgnoreCase) || fi.Extension.EndsWith(".dm", StringComparison.OrdinalIgnoreCase) || fi.Extension.EndsWith(".fsv_sig", StringComparison.OrdinalIgnoreCase)))
			{
				pkgs.Add(fi);
				size += fi.Length;
			}
			else
			{
				throw ExFactory.InvalidOperation($"The provided package ({fi.Name}) has no valid format, only .apk, .dm and .fsv_sig are allowed.");
			}
		}
		srv = args.IsSet(PackageInstallArgs.NoStreaming) ? "exec:pm" : (Features.Contains("abb_exec") ? "abb_exec:package" : "exec:cmd package");

		using (var channel = GetChannel(-1))
		{
			List<string> sArgs = [srv, "install-create", "-S", size.ToString(NumberFormatInfo.InvariantInfo)];
			sArgs.InsertRange(2, args.ToStringArray());

			if (channel != null && await channel.OpenAsync([.. sArgs]).ConfigureAwait(false))
			{
				amount = await channel.ReadAsync(buffer).ConfigureAwait(false);
				if (amount > 0)
				{
					string res = channel.OutputEncoding.GetString(buffer.Span[0..amount]);
					if (res.StartsWith("success", StringComparison.OrdinalIgnoreCase))
					{
						int startI;
						int endI;
						if ((startI = res.LastIndexOf('[') + 1) > 0)
						{
							if ((endI = res.LastIndexOf(']')) > 0)
							{
								if (long.TryParse(res[startI..endI], out var sessionId) && sessionId > 0)
								{
									sesId = sessionId.ToString(NumberFormatInfo.InvariantInfo);
									goto SESSIONCREATED;
								}
							}
						}
					}
				}
			}
			throw ExFactory.InvalidOperation("Failed to retrieve a session id.");
		}
		SESSIONCREATED:
		try
		{
			for (int i = 0; i < pkgs.Count; i++)
			{
				using var channel = GetChannel(-1);
				using var stream = pkgs[i].Open(FileMode.Open, FileAccess.Read, FileShare.Read);
				if (channel != null && await channel.OpenAsync([srv, "install-write", "-S", stream.Length.ToString(NumberFormatInfo.InvariantInfo), sesId, pkgs[i].Name, "-"]).ConfigureAwait(false))
				{
					long count = 0;
					while (count < stream.Length)
					{
						if ((amount = await stream.ReadAsync(buffer).ConfigureAwait(false)) <= 0)
						{
							break;
						}

						await channel.WriteAsync(buffer.Slice(0, amount)).ConfigureAwait(false);

						count += amount;
					}
					// If the write loop stopped early, amount still holds its last read result of
					// 0 or less. The test below then fails and the IO exception is thrown.
					if (count == stream.Length)
					{
						amount = await channel.ReadAsync(buffer).ConfigureAwait(false);
					}
					if (amount > 0 && channel.OutputEncoding.GetString(buffer.Slice(0, amount).Span).StartsWith("success", StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					throw ExFactory.IO($"Couldn't write {pkgs[i].Name} to the session ({sesId}).");
				}
				throw ExFactory.InvalidOperation($"The channel for {pkgs[i].Name} couldn't be opened.");
			}

			using (var channel = GetChannel(-1))
			{
				if (channel != null && await channel.OpenAsync([srv, "install-commit", sesId]).ConfigureAwait(false))
				{
					amount = await channel.ReadAsync(buffer).ConfigureAwait(false);
					if (amount > 0 && channel.OutputEncoding.GetString(buffer.Slice(0, amount).Span).StartsWith("success", StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
				throw ExFactory.InvalidOperation($"The session ({sesId}) couldn't be commited.");
			}
		}
		catch (Exception e)
		{
			// The abandon counts as done only if the channel opens and its first reply starts with
			// "success". The short-circuit skips the read when the open fails.
			using var channel = GetChannel(-1);
			if (channel == null || !await channel.OpenAsync([srv, "install-abandon", sesId]).ConfigureAwait(false) || ((amount = await channel.ReadAsync(buffer).ConfigureAwait(false)) <= 0) || (!channel.OutputEncoding.GetString(buffer.Slice(0, amount).Span).StartsWith("success", StringComparison.OrdinalIgnoreCase)))
			{
				throw ExFactory.InvalidOperation($"The session ({sesId}) couldn't be terminated.", e);
			}
			throw;
		}
	}

	/// <inheritdoc />
	public bool InstallMultiPackage(IEnumerable<string[]> localPaths, PackageInstallArgs args = PackageInstallArgs.None)
	{
		if (!Features.Contains("cmd"))
		{
			throw ExFactory.NotSupportedFeature("cmd");
		}

		if (localPaths == null || !localPaths.Any())
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPaths), typeof(IEnumerable<string>));
		}

		// Rejected up front because every step of this flow uses the streaming package service.
		if (args.IsSet(PackageInstallArgs.NoStreaming))
		{
			throw ExFactory.Argument(nameof(args), $"{PackageInstallArgs.NoStreaming} is not supported by multi-package install.");
		}

		bool apex = false;
		int amount;
		string sesId;
		List<FileInfo[]> pkgs = [];
		string srv;

		foreach (var pkgp in localPaths)
		{
			// An entry with more than one path is a split package and may contain only .apk files.
			// A one-path entry may be .apk or .apex.
			if (pkgp.Length > 1)
			{
				List<FileInfo> files = [];
				for (int i = 0; i < pkgp.Length; i++)
				{
					var fi = new FileInfo(pkgp[i]);
					if (fi.Exists && fi.Extension.EndsWith(".apk", StringComparison.OrdinalIgnoreCase))
					{
						files.Add(fi);
					}
					else
					{
						throw ExFactory.InvalidOperation($"The provided package ({fi.Name}) couldn't be found or has no valid format, only .apk is allowed in split notation.");
					}
				}
				pkgs.Add([.. files]);
			}
			else
			{
				var fi = new FileInfo(pkgp[0]);
				if (fi.Exists)
				{
					if (fi.Extension.EndsWith(".apk", StringComparison.OrdinalIgnoreCase) || fi.Extension.EndsWith(".apex", StringComparison.OrdinalIgnoreCase))
					{
						// The first .apex entry checks the apex feature once and sets apex. That
						// flag then adds --staged to the parent and to every child session.
						if (!apex && fi.Extension.EndsWith(".apex", StringComparison.OrdinalIgnoreCase))
						{
							if (!Features.Contains("apex"))
							{
								throw ExFactory.NotSupportedFeature("apex");
							}
							apex = true;
						}
						pkgs.Add([fi]);
						continue;
					}
				}
				throw ExFactory.InvalidOperation($"The provided package ({fi.Name}) couldn't be found or has no valid format, only .apk and .apex are allowed.");
			}
		}

		Span<byte> buffer = new byte[CMAX];
		List<string> sesIds = [];
		srv = Features.Contains("abb_exec") ? "abb_exec:package" : "exec:cmd package";

		using (var channel = GetChannel(-1))
		{
			// The parent session is created with --multi-package, plus --staged when any APEX is
			// present. The flags go in after install-create. Its id always becomes sesIds[0].
			List<string> sArgs = [srv, "install-create", "--multi-package", apex ? "--staged" : null];
			sArgs.InsertRange(2, args.ToStringArray());

			if (channel != null && channel.Open([.. sArgs]))
			{
				if ((amount = channel.Read(buffer)) > 0)
				{
					string res = channel.OutputEncoding.GetString(buffer[0..amount]);
					if (res.StartsWith("success", StringComparison.OrdinalIgnoreCase))
					{
						int startI;
						int endI;
						if ((startI = res.LastIndexOf('[') + 1) > 0)
						{
							if ((endI = res.LastIndexOf(']')) > 0)
							{
								if (long.TryParse(res[startI..endI], out var sessionId) && sessionId > 0)
								{
									sesIds.Add(sessionId.ToString(NumberFormatInfo.InvariantInfo));
									goto MASTERSESSIONCREATED;
								}
							}
						}
					}
				}
			}
			throw ExFactory.InvalidOperation($"Failed to retrieve the base session id.");
		}
		MASTERSESSIONCREATED:
		try
		{
			for (int i = 0; i < pkgs.Count; i++)
			{
				using (var channel = GetChannel(-1))
				{
					// One child session is created per entry, with --apex only when the entry is a
					// single .apex file. Example: [["base.apk","split.apk"],["mod.apex"]] gives
					// apex=true, child 1 with --staged, child 2 with --staged and --apex, and
					// sesIds = [parent, child1, child2].
					List<string> sArgs = [srv, "install-create", apex ? "--staged" : null, pkgs[i].Length == 1 && pkgs[i][0].Extension.EndsWith(".apex", StringComparison.OrdinalIgnoreCase) ? "--apex" : null];
					sArgs.InsertRange(2, args.ToStringArray());

					if (channel != null && channel.Open([.. sArgs]))
					{
						if ((amount = channel.Read(buffer)) > 0)
						{
							string res = channel.OutputEncoding.GetString(buffer[0..amount]);
							if (res.StartsWith("success", StringComparison.OrdinalIgnoreCase))
							{
								int startI;
								int endI;
								if ((startI = res.LastIndexOf('[') + 1) > 0)
								{
									if ((endI = res.LastIndexOf(']')) > 0)
									{
										if (long.TryParse(res[startI..endI], out var sessionId) && sessionId > 0)
										{
											// The child id is stored in sesIds for linking and
											// abandon, and in sesId for the writes that follow.
											sesIds.Add(sesId = sessionId.ToString(NumberFormatInfo.InvariantInfo));
											goto SESSIONCREATED;
										}
									}
								}
							}
						}
					}
					throw ExFactory.InvalidOperation($"Failed to retrieve a session id.");
					SESSIONCREATED:;
				}
				// Every file of the entry is written into the current child session with the same
				// install-write protocol as InstallMultiple.
				for (int j = 0; j < pkgs[i].Length; j++)
				{
					using var channel = GetChannel(-1);
					using var stream = pkgs[i][j].Open(FileMode.Open, FileAccess.Read, FileShare.Read);
					if (channel != null && channel.Open(srv, "install-write", "-S", stream.Length.ToString(NumberFormatInfo.InvariantInfo), sesId, pkgs[i][j].Name, "-"))
					{
						long count = 0;
						while (count < stream.Length)
						{
							if ((amount = stream.Read(buffer)) <= 0)
							{
								break;
							}

							channel.Write(buffer[0..amount]);
							count += amount;
						}
						if (count == stream.Length)
						{
							if ((amount = channel.Read(buffer)) > 0)
							{
								if (channel.OutputEncoding.GetString(buffer[0..amount]).StartsWith("success", StringComparison.OrdinalIgnoreCase))
								{
									continue;
								}
							}
						}
						throw ExFactory.IO($"Couldn't write {pkgs[i][j].Name} to the session ({sesId}).");
					}
					throw ExFactory.InvalidOperation($"The channel for {pkgs[i][j].Name} couldn't be opened.");
				}
			}

			using (var channel = GetChannel(-1))
			{
				// install-add-session receives the parent id first and then every child id in
				// creation order, all taken from sesIds.
				List<string> sArgs = [srv, "install-add-session"];
				sArgs.AddRange([.. sesIds]);

				if (channel != null && channel.Open([.. sArgs]))
				{
					if ((amount = channel.Read(buffer)) > 0 && (channel.OutputEncoding.GetString(buffer[0..amount]).StartsWith("success", StringComparison.OrdinalIgnoreCase)))
					{
						goto SESSIONSLINKED;
					}
				}
				throw ExFactory.InvalidOperation($"The sessions couldn't be linked to ({sesIds[0]}).");
				SESSIONSLINKED:;
			}

			using (var channel = GetChannel(-1))
			{
				// Only the parent session is committed, which commits the linked children with it.
				if (channel != null && channel.Open(srv, "install-commit", sesIds[0]))
				{
					if ((amount = channel.Read(buffer)) > 0 && (channel.OutputEncoding.GetString(buffer[0..amount]).StartsWith("success", StringComparison.OrdinalIgnoreCase)))
					{
						return true;
					}
				}
				throw ExFactory.InvalidOperation($"The session ({sesIds[0]}) couldn't be commited.");
			}
		}
		catch (Exception e)
		{
			// Sessions are abandoned in creation order, parent first. The first abandon that fails
			// stops the loop and throws a wrapper, so later sessions get no abandon request.
			for (int i = 0; i < sesIds.Count; i++)
			{
				using var channel = GetChannel(-1);
				if (channel != null && channel.Open(srv, "install-abandon", sesIds[i]))
				{
					if ((amount = channel.Read(buffer)) > 0 && (channel.OutputEncoding.GetString(buffer[0..amount]).StartsWith("success", StringComparison.OrdinalIgnoreCase)))
					{
						continue;
					}
				}
				throw ExFactory.InvalidOperation($"The session ({sesIds[i]}) couldn't be terminated.", e);
			}
			// Reached only when every abandon succeeded; the original exception is rethrown.
			throw;
		}
	}

	/// <inheritdoc />
	public async Task<bool> InstallMultiPackageAsync(IEnumerable<string[]> localPaths, PackageInstallArgs args = PackageInstallArgs.None)
	{
		// Same validation, session layout and cleanup order as InstallMultiPackage, with every
		// channel call awaited.
		if (!Features.Contains("cmd"))
		{
			throw ExFactory.NotSupportedFeature("cmd");
		}

		if (localPaths == null || !localPaths.Any())
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPaths), typeof(IEnumerable<string>));
		}

		if (args.IsSet(PackageInstallArgs.NoStreaming))
		{
			throw ExFactory.Argument(nameof(args), $"{PackageInstallArgs.NoStreaming} is not supported by multi-package install.");
		}

		bool apex = false;
		int amount;
		string sesId;
		List<FileInfo[]> pkgs = [];
		string srv;

		foreach (var pkgp in localPaths)
		{
			if (pkgp.Length > 1)
			{
				List<FileInfo> files = [];
				for (int i = 0; i < pkgp.Length; i++)
				{
					var fi = new FileInfo(pkgp[i]);
					if (fi.Exists && fi.Extension.EndsWith(".apk", StringComparison.OrdinalIgnoreCase))
					{
						files.Add(fi);
					}
					else
					{
						throw ExFactory.InvalidOperation($"The provided package ({fi.Name}) couldn't be found or has no valid format, only .apk is allowed in split notation.");
					}
				}
				pkgs.Add([.. files]);
			}
			else
			{
				var fi = new FileInfo(pkgp[0]);
				if (fi.Exists)
				{
					if (fi.Extension.EndsWith(".apk", StringComparison.OrdinalIgnoreCase) || fi.Extension.EndsWith(".apex", StringComparison.OrdinalIgnoreCase))
					{
						if (!apex && fi.Extension.EndsWith(".apex", StringComparison.OrdinalIgnoreCase))
						{
							if (!Features.Contains("apex"))
							{
								throw ExFactory.NotSupportedFeature("apex");
							}
							apex = true;
						}
						pkgs.Add([fi]);
						continue;
					}
				}
				throw ExFactory.InvalidOperation($"The provided package ({fi.Name}) couldn't be found or has no valid format, only .apk and .apex are allowed.");
			}
		}

		Memory<byte> buffer = new byte[CMAX];
		List<string> sesIds = [];
		srv = Features.Contains("abb_exec") ? "abb_exec:package" : "exec:cmd package";

		using (var channel = GetChannel(-1))
		{
			List<string> sArgs = [srv, "install-create", "--multi-package", apex ? "--staged" : null];
			sArgs.InsertRange(2, args.ToStringArray());

			if (channel != null && await channel.OpenAsync([.. sArgs]).ConfigureAwait(false))
			{
				amount = await channel.ReadAsync(buffer).ConfigureAwait(false);
				if (amount > 0)
				{
					string res = channel.OutputEncoding.GetString(buffer.Span[0..amount]);
					if (res.StartsWith("success", StringComparison.OrdinalIgnoreCase))
					{
						int startI;
						int endI;
						if ((startI = res.LastIndexOf('[') + 1) > 0)
						{
							if ((endI = res.LastIndexOf(']')) > 0)
							{
								if (long.TryParse(res[startI..endI], out var sessionId) && sessionId > 0)
								{
									sesIds.Add(sessionId.ToString(NumberFormatInfo.InvariantInfo));
									goto MASTERSESSIONCREATED;
								}
							}
						}
					}
				}
			}
			throw ExFactory.InvalidOperation($"Failed to retrieve the base session id.");
		}
		MASTERSESSIONCREATED:
		try
		{
			for (int i = 0; i < pkgs.Count; i++)
			{
				using (var channel = GetChannel(-1))
				{
					List<string> sArgs = [srv, "install-create", apex ? "--staged" : null, pkgs[i].Length == 1 && pkgs[i][0].Extension.EndsWith(".apex", StringComparison.OrdinalIgnoreCase) ? "--apex" : null];
					sArgs.InsertRange(2, args.ToStringArray());

					if (channel != null && await channel.OpenAsync([.. sArgs]).ConfigureAwait(false))
					{
						amount = await channel.ReadAsync(buffer).ConfigureAwait(false);
						if (amount > 0)
						{
							string res = channel.OutputEncoding.GetString(buffer.Slice(0, amount).Span);
							if (res.StartsWith("success", StringComparison.OrdinalIgnoreCase))
							{
								int startI;
								int endI;
								if ((startI = res.LastIndexOf('[') + 1) > 0)
								{
									if ((endI = res.LastIndexOf(']')) > 0)
									{
										if (long.TryParse(res[startI..endI], out var sessionId) && sessionId > 0)
										{
											sesIds.Add(sesId = sessionId.ToString(NumberFormatInfo.InvariantInfo));
											goto SESSIONCREATED;
										}
									}
								}
							}
						}
					}
					throw ExFactory.InvalidOperation($"Failed to retrieve a session id.");
					SESSIONCREATED:;
				}
				for (int j = 0; j < pkgs[i].Length; j++)
				{
					using var channel = GetChannel(-1);
					using var stream = pkgs[i][j].Open(FileMode.Open, FileAccess.Read, FileShare.Read);
					if (channel != null && await channel.OpenAsync([srv, "install-write", "-S", stream.Length.ToString(NumberFormatInfo.InvariantInfo), sesId, pkgs[i][j].Name, "-"]).ConfigureAwait(false))
					{
						long count = 0;
						while (count < stream.Length)
						{
							if ((amount = await stream.ReadAsync(buffer).ConfigureAwait(false)) <= 0)
							{
								break;
							}

							await channel.WriteAsync(buffer.Slice(0, amount)).ConfigureAwait(false);

							count += amount;
						}
						if (count == stream.Length)
						{
							amount = await channel.ReadAsync(buffer).ConfigureAwait(false);
						}
						if (amount > 0 && channel.OutputEncoding.GetString(buffer.Slice(0, amount).Span).StartsWith("success", StringComparison.OrdinalIgnoreCase))
						{
							continue;
						}
						throw ExFactory.IO($"Couldn't write {pkgs[i][j].Name} to the session ({sesId}).");
					}
					throw ExFactory.InvalidOperation($"The channel for {pkgs[i][j].Name} couldn't be opened.");
				}
			}

			using (var channel = GetChannel(-1))
			{
				List<string> sArgs = [srv, "install-add-session"];
				sArgs.AddRange([.. sesIds]);

				if (channel != null && await channel.OpenAsync([.. sArgs]).ConfigureAwait(false))
				{
					amount = await channel.ReadAsync(buffer).ConfigureAwait(false);
					if (amount > 0 && (channel.OutputEncoding.GetString(buffer.Slice(0, amount).Span).StartsWith("success", StringComparison.OrdinalIgnoreCase)))
					{
						goto SESSIONSLINKED;
					}
				}
				throw ExFactory.InvalidOperation($"The sessions couldn't be linked to ({sesIds[0]}).");
				SESSIONSLINKED:;
			}

			using (var channel = GetChannel(-1))
			{
				if (channel != null && await channel.OpenAsync([srv, "install-commit", sesIds[0]]).ConfigureAwait(false))
				{
					amount = await channel.ReadAsync(buffer).ConfigureAwait(false);
					if (amount > 0 && (channel.OutputEncoding.GetString(buffer.Slice(0, amount).Span).StartsWith("success", StringComparison.OrdinalIgnoreCase)))
					{
						return true;
					}
				}
				throw ExFactory.InvalidOperation($"The session ({sesIds[0]}) couldn't be commited.");
			}
		}
		catch (Exception e)
		{
			for (int i = 0; i < sesIds.Count; i++)
			{
				using var channel = GetChannel(-1);
				// A child whose abandon fails throws the wrapper immediately, as in the
				// synchronous version.
				if (channel == null || !await channel.OpenAsync([srv, "install-abandon", sesIds[i]]).ConfigureAwait(false) || ((amount = await channel.ReadAsync(buffer).ConfigureAwait(false)) <= 0) || (!channel.OutputEncoding.GetString(buffer.Slice(0, amount).Span).StartsWith("success", StringComparison.OrdinalIgnoreCase)))
				{
					throw ExFactory.InvalidOperation($"The session ({sesIds[i]}) couldn't be terminated.", e);
				}
			}
			throw;
		}
	}

	/// <inheritdoc/>
	public IEnumerable<string> JDWP(bool track = false, CancellationToken cancellationToken = default)
	{
		// Because the method uses yield, nothing runs, not even opening the channel, until
		// enumeration starts. The channel is disposed when enumeration ends or the enumerator is
		// disposed.
		using var channel = GetChannel(-1);

		// The service is "track-jdwp" when tracking and "jdwp" otherwise. A null channel or a
		// refused open yields nothing.
		if (channel?.Open($"{(track ? "track-" : string.Empty)}jdwp") ?? false)
		{
			var res = string.Empty;
			var buffer = new byte[DMAX];
			int amount;
			// track-jdwp sends each list as its length in four hex digits and the text; a list is read whole.
			while (!cancellationToken.IsCancellationRequested && (amount = track ? (ReadAll(0, 4) && int.TryParse(Encoding.ASCII.GetString(buffer, 0, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var length) && ReadAll(4, length) ? 4 + length : 0) : Read(0, DMAX)) > 0)
			{
				// In track mode the four header bytes are skipped, and amount counts them.
				// Example: header "000a" gives length 10, amount 14, and text decoded from bytes 4
				// to 13.
				res += track ? channel.OutputEncoding.GetString(buffer, 4, amount - 4) : channel.OutputEncoding.GetString(buffer, 0, amount);
				// Every complete line is yielded. The last piece, which may be partial, is carried
				// into the next read. Example: "12\n34" yields "12" and keeps "34".
				var lines = Helper.FixLine(res).Split('\n');
				for (int i = 0; i < lines.Length - 1; i++)
				{
					if (cancellationToken.IsCancellationRequested)
					{
						yield break;
					}
					yield return lines[i];
				}
				res = lines[^1];
			}
			// Text left over when the channel ends is yielded as a final line.
			if (!string.IsNullOrEmpty(res))
			{
				yield return res;
			}

			// A cancelled token ends a waiting read with 0.
			int Read(int offset, int count)
			{
				try
				{
					return channel.ReadAsync(buffer, offset, count, cancellationToken).GetAwaiter().GetResult();
				}
				catch (OperationCanceledException)
				{
					return 0;
				}
			}

			// Reads until count bytes have arrived from offset onward. Returns false when the
			// channel ends or the read is cancelled first.
			bool ReadAll(int offset, int count)
			{
				int read;
				while (count > 0 && (read = Read(offset, count)) > 0)
				{
					offset += read;
					count -= read;
				}
				return count == 0;
			}
		}
	}

	/// <inheritdoc/>
	public bool Pull(string remotePath, string localPath, CancellationToken cancellationToken = default)
		=> Pull(remotePath, localPath, default, cancellationToken);

	/// <inheritdoc/>
	public bool Pull(string remotePath, string localPath, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(remotePath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
		}

		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		// The remote path is tested as a file first and as a directory second.
		var afi = Device.IO.FileInfo(remotePath);
		if (afi.Exists)
		{
			//File to File OR File to Dir transfer
			if (Directory.Exists(localPath))
			{
				// If the local path is an existing directory, the remote file name is appended.
				// Otherwise the local path names the target file.
				localPath = Path.Combine(localPath, afi.Name);
			}
			return afi.PullTo(new FileInfo(localPath), transferEventHandler, cancellationToken);
		}

		var adi = Device.IO.DirectoryInfo(remotePath);
		if (adi.Exists)
		{
			//Dir to Dir transfer
			return adi.PullTo(new DirectoryInfo(localPath), transferEventHandler, cancellationToken);
		}

		// Reached when the remote path exists neither as a file nor as a directory.
		throw ExFactory.IO("The provided \"remotePath\" could not be found");
	}

	/// <inheritdoc/>
	public Task<bool> PullAsync(string remotePath, string localPath, CancellationToken cancellationToken = default)
		=> PullAsync(remotePath, localPath, default, cancellationToken);

	/// <inheritdoc/>
	public async Task<bool> PullAsync(string remotePath, string localPath, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(remotePath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
		}

		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		// Same lookup order and local path rules as Pull, with the transfers awaited.
		var afi = Device.IO.FileInfo(remotePath);

		if (afi.Exists)
		{
			//File to File OR File to Dir transfer
			if (Directory.Exists(localPath))
			{
				localPath = Path.Combine(localPath, afi.Name);
			}
			return await afi.PullToAsync(new FileInfo(localPath), transferEventHandler, cancellationToken).ConfigureAwait(false);
		}

		var adi = Device.IO.DirectoryInfo(remotePath);

		if (adi.Exists)
		{
			//Dir to Dir transfer
			return await adi.PullToAsync(new DirectoryInfo(localPath), transferEventHandler, cancellationToken).ConfigureAwait(false);
		}

		throw ExFactory.IO("The provided \"remotePath\" could not be found");
	}

	/// <inheritdoc/>
	public bool Push(string localPath, string remotePath, CancellationToken cancellationToken = default)
		=> Push(localPath, remotePath, default, cancellationToken);

	/// <inheritdoc/>
	public bool Push(string localPath, string remotePath, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		if (string.IsNullOrEmpty(remotePath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
		}

		if (File.Exists(localPath))
		{
			//File to File OR File to Dir transfer
			var fi = new FileInfo(localPath);
			// Unlike Pull and Copy, there is no existence check: only a trailing "/" marks the
			// remote path as a directory. Example: C:\a.apk to "/sdcard/" gives /sdcard/a.apk,
			// while "/sdcard" without the slash is used as the file name.
			if (remotePath.EndsWith("/", StringComparison.Ordinal))
			{
				remotePath = UPath.Combine(remotePath, fi.Name);
			}
			var afi = Device.IO.FileInfo(remotePath);
			return afi.PushFrom(fi, transferEventHandler, cancellationToken);
		}

		if (Directory.Exists(localPath))
		{
			//Dir to Dir transfer
			var adi = Device.IO.DirectoryInfo(remotePath);
			// A local directory is pushed into the remote directory object, and the remote path is
			// kept unchanged.
			return adi.PushFrom(new DirectoryInfo(localPath), transferEventHandler, cancellationToken);
		}

		throw ExFactory.IO("The provided \"localPath\" could not be found");
	}

	/// <inheritdoc/>
	public Task<bool> PushAsync(string localPath, string remotePath, CancellationToken cancellationToken = default)
		=> PushAsync(localPath, remotePath, default, cancellationToken);

	/// <inheritdoc/>
	public async Task<bool> PushAsync(string localPath, string remotePath, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		if (string.IsNullOrEmpty(remotePath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
		}

		if (File.Exists(localPath))
		{
			//File to File OR File to Dir transfer
			var fi = new FileInfo(localPath);
			// Same trailing-slash rule as Push.
			if (remotePath.EndsWith("/", StringComparison.Ordinal))
			{
				remotePath = UPath.Combine(remotePath, fi.Name);
			}
			var afi = Device.IO.FileInfo(remotePath);
			return await afi.PushFromAsync(fi, transferEventHandler, cancellationToken).ConfigureAwait(false);
		}

		if (Directory.Exists(localPath))
		{
			//Dir to Dir transfer
			var adi = Device.IO.DirectoryInfo(remotePath);
			return await adi.PushFromAsync(new DirectoryInfo(localPath), transferEventHandler, cancellationToken).ConfigureAwait(false);
		}

		throw ExFactory.IO("The provided \"localPath\" could not be found");
	}

	/// <inheritdoc/>
	public bool Reboot(BootMode mode)
	{
		using var channel = GetChannel(-1);
		// BootMode values not listed map to an empty suffix, which sends plain "reboot:". Success
		// means only that the service opened; no reply is read.
		if (channel?.Open("reboot:" + mode switch
		{
			BootMode.Bootloader => "bootloader",
			BootMode.DFU => "dfu",
			BootMode.Download => "download",
			BootMode.Fastboot => "fastboot",
			BootMode.Recovery => "recovery",
			BootMode.Rescue => "rescue",
			BootMode.Sideload => "sideload",
			BootMode.SideloadAutoReboot => "sideload-auto-reboot",
			_ => string.Empty
		}) ?? false)
		{
			//When rebooting ADB connection becomes offline first!
			SetOffline(true);
			return true;
		}
		return false;
	}

	/// <inheritdoc/>
	public bool Remount()
	{
		using var channel = GetChannel(-1);
		if (channel != null && channel.Open("remount:"))
		{
			Span<byte> tdata = new byte[DMAX];
			int amount;
			// Only the first reply chunk, up to 8192 bytes, is checked. It must be non-empty and
			// must not contain "fail", case-insensitive.
			return (amount = channel.Read(tdata)) > 0 && !channel.OutputEncoding.GetString(tdata[0..amount]).Contains("fail", StringComparison.OrdinalIgnoreCase);
		}
		return false;
	}

	/// <inheritdoc/>
	public IEnumerable<string> RescueGetProp(string? property = null)
	{
		using var channel = GetChannel(-1);

		// A null property sends "rescue-getprop:" with nothing after the colon. Enumeration is
		// deferred, like JDWP.
		if (channel?.Open($"rescue-getprop:{property ?? string.Empty}") ?? false)
		{
			var res = string.Empty;
			var buffer = new byte[DMAX];
			int amount;
			// Uses the same carry-over line splitting as JDWP, but has no cancellation.
			while ((amount = channel.Read(buffer, 0, DMAX)) > 0)
			{
				res += channel.OutputEncoding.GetString(buffer, 0, amount);
				var lines = Helper.FixLine(res).Split('\n');
				for (int i = 0; i < lines.Length - 1; i++)
				{
					yield return lines[i];
				}
				res = lines[^1];
			}
			if (!string.IsNullOrEmpty(res))
			{
				yield return res;
			}
		}
	}

	/// <inheritdoc/>
	public bool RescueInstall(string localPath, CancellationToken cancellationToken = default) => Sideload(localPath, true, null, cancellationToken);

	/// <inheritdoc/>
	public bool RescueInstall(string localPath, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default) => Sideload(localPath, true, transferEventHandler, cancellationToken);

	/// <inheritdoc/>
	public Task<bool> RescueInstallAsync(string localPath, CancellationToken cancellationToken = default) => SideloadAsync(localPath, true, null, cancellationToken);

	/// <inheritdoc/>
	public Task<bool> RescueInstallAsync(string localPath, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default) => SideloadAsync(localPath, true, transferEventHandler, cancellationToken);

	/// <inheritdoc/>
	public bool RescueWipe(string partition)
	{
		using var channel = GetChannel(-1);
		// The 8-byte reply buffer's length also goes into the service string, giving
		// "rescue-wipe:<partition>:8".
		Span<byte> res = new byte[8];

		// Success needs a single read that returns exactly 8 bytes matching SE_DONE, read
		// little-endian.
		return channel != null && channel.Open(Invariant($"rescue-wipe:{partition}:{res.Length}")) && channel.Read(res) == res.Length && res.GetUInt64LE() == SE_DONE;
	}

	/// <inheritdoc/>
	public bool Restore(string localPath, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		var fi = new FileInfo(localPath);

		// A missing file throws before any channel is opened.
		if (!fi.Exists)
		{
			throw ExFactory.FileNotFound(localPath);
		}

		using var channel = GetChannel(-1);
		if (channel != null && channel.Open("restore:"))
		{
			Span<byte> buffer = new byte[CMAX];
			int amount;
			using var stream = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
			// The archive is streamed in 65536-byte chunks, with cancellation checked between
			// chunks.
			while (!cancellationToken.IsCancellationRequested)
			{
				if ((amount = stream.Read(buffer)) <= 0)
				{
					break;
				}

				channel.Write(buffer[0..amount]);
			}
			if (!cancellationToken.IsCancellationRequested)
			{
				// After the archive, a block of 1024 zero bytes is written and one reply is read
				// and discarded. True is returned whatever that reply contains.
				buffer = new byte[EOD];
				channel.Write(buffer);
				_ = channel.Read(buffer);
				return true;
			}
		}
		return false;
	}

	/// <inheritdoc/>
	public async Task<bool> RestoreAsync(string localPath, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		var fi = new FileInfo(localPath);

		if (!fi.Exists)
		{
			throw ExFactory.FileNotFound(localPath);
		}

		using var channel = GetChannel(-1);
		if (channel != null && await channel.OpenAsync("restore:").ConfigureAwait(false))
		{
			Memory<byte> buffer = new byte[CMAX];
			int amount;
			using (var stream = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// The token only reaches ReadAsync and WriteAsync. The check after the loop
				// decides between writing the end block and returning false.
				while ((amount = await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
				{
					await channel.WriteAsync(buffer.Slice(0, amount), cancellationToken).ConfigureAwait(false);
				}
			}
			if (!cancellationToken.IsCancellationRequested)
			{
				buffer = new byte[EOD];
				await channel.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
				_ = await channel.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
				return true;
			}
		}
		return false;
	}

	/// <inheritdoc/>
	public IEnumerable<string> Reverse(string args)
	{
		// Both port types default to TCP and both ports to null.
		return Reverse(args, FRPortType.TCP, null, FRPortType.TCP, null);
	}

	/// <inheritdoc/>
	public IEnumerable<string> Reverse(string args, FRPortType remotePortType, string? remotePort)
	{
		return Reverse(args, remotePortType, remotePort, FRPortType.TCP, null);
	}

	/// <inheritdoc/>
	public IEnumerable<string> Reverse(FRPortType remotePortType, string? remotePort, FRPortType localPortType, string? localPort)
	{
		// The port pair is given with no extra argument text.
		return Reverse(null, remotePortType, remotePort, localPortType, localPort);
	}

	/// <inheritdoc/>
	public bool Root()
	{
		using var channel = GetChannel(-1);
		if (channel != null && channel.Open("root:"))
		{
			Span<byte> tdata = new byte[DMAX];
			int amount;
			// Succeeds only when the first reply, trimmed, starts with "restarting". Any other
			// reply returns false and leaves the state unchanged.
			if ((amount = channel.Read(tdata)) > 0 && channel.OutputEncoding.GetString(tdata[0..amount]).Trim().StartsWith("restarting", StringComparison.OrdinalIgnoreCase))
			{
				//When switching to root ADB connection becomes offline first!
				SetOffline(true);
				return true;
			}
		}
		return false;
	}

	/// <inheritdoc />
	public IEnumerable<string> ShellCmd(string cmd, int timeout = 0)
		=> ShellCmd(cmd, default, CancellationToken.None, timeout);

	/// <inheritdoc />
	public IEnumerable<string> ShellCmd(string cmd, CancellationToken cancellationToken, int timeout = 0)
		=> ShellCmd(cmd, default, cancellationToken, timeout);

	/// <inheritdoc />
	public IEnumerable<string> ShellCmd(string cmd, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
	{
		if (string.IsNullOrEmpty(cmd))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
		}

		// Each call gets its own shell, disposed when the method returns.
		using var sh = GetShell();
		if (sh != null)
		{
			List<string> res = [];
			// Error and output lines go into one list under its lock, so the list holds them in
			// the order the handlers ran.
			sh.ErrorEventHandler += (s, e) =>
			{
				lock (res)
				{
					res.Add(e.Data);
				}
			};
			sh.OutputEventHandler += (s, e) =>
			{
				lock (res)
				{
					res.Add(e.Data);
				}
			};
			if (shellDataEventHandler != null)
			{
				// The caller's handler receives the same lines as they arrive, in addition to the
				// internal list.
				sh.ErrorEventHandler += shellDataEventHandler;
				sh.OutputEventHandler += shellDataEventHandler;
			}

			// Cancellation kills a shell that is still running. The registration is disposed
			// before the shell, because it was declared later.
			using (cancellationToken.Register(() =>
			{
				if (!sh.HasExited)
				{
					sh.Kill();
				}
			}))
			{
				// A timeout of 0 means CmdTimeout. A failed start, a wait that returns false or a
				// cancellation all return an empty list, never the partial output.
				if (sh.Start(cmd) && sh.WaitForExit(timeout == 0 ? CmdTimeout : timeout) && !cancellationToken.IsCancellationRequested)
				{
					return res;
				}
			}
		}
		return [];
	}

	/// <inheritdoc />
	public Task<IEnumerable<string>> ShellCmdAsync(string cmd, int timeout = 0)
		=> ShellCmdAsync(cmd, default, CancellationToken.None, timeout);

	/// <inheritdoc />
	public Task<IEnumerable<string>> ShellCmdAsync(string cmd, CancellationToken cancellationToken, int timeout = 0)
		=> ShellCmdAsync(cmd, default, cancellationToken, timeout);

	/// <inheritdoc />
	public async Task<IEnumerable<string>> ShellCmdAsync(string cmd, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
	{
		if (string.IsNullOrEmpty(cmd))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
		}

		using var sh = GetShell();
		if (sh != null)
		{
			List<string> res = [];
			sh.ErrorEventHandler += (s, e) =>
			{
				lock (res)
				{
					res.Add(e.Data);
				}
			};
			sh.OutputEventHandler += (s, e) =>
			{
				lock (res)
				{
					res.Add(e.Data);
				}
			};
			if (shellDataEventHandler != null)
			{
				sh.ErrorEventHandler += shellDataEventHandler;
				sh.OutputEventHandler += shellDataEventHandler;
			}

			using (cancellationToken.Register(() =>
			{
				if (!sh.HasExited)
				{
					sh.Kill();
				}
			}))
			{
				bool res2 = sh.Start(cmd);
				if (res2)
				{
					// The blocking wait runs on a thread-pool thread, so the awaiting caller's
					// thread is not held.
					res2 = await Task.Run(() => sh.WaitForExit(timeout == 0 ? CmdTimeout : timeout)).ConfigureAwait(false);
				}

				if (res2 && !cancellationToken.IsCancellationRequested)
				{
					return res;
				}
			}
		}
		return [];
	}

	/// <inheritdoc />
	public int ShellCmdHRes(string cmd, int timeout = 0)
		=> ShellCmdHRes(cmd, default, CancellationToken.None, timeout);

	/// <inheritdoc />
	public int ShellCmdHRes(string cmd, CancellationToken cancellationToken, int timeout = 0)
		=> ShellCmdHRes(cmd, default, cancellationToken, timeout);

	/// <inheritdoc />
	public int ShellCmdHRes(string cmd, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
	{
		if (string.IsNullOrEmpty(cmd))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
		}

		using var sh = GetShell();
		if (sh != null)
		{
			if (shellDataEventHandler != null)
			{
				sh.ErrorEventHandler += shellDataEventHandler;
				sh.OutputEventHandler += shellDataEventHandler;
			}

			using (cancellationToken.Register(() =>
			{
				if (!sh.HasExited)
				{
					sh.Kill();
				}
			}))
			{
				// Start is called with true here, and the result is the shell's exit code. -1 is
				// returned when there is no shell, the start fails, the wait fails or the call is
				// cancelled.
				if (sh.Start(cmd, true) && sh.WaitForExit(timeout == 0 ? CmdTimeout : timeout) && !cancellationToken.IsCancellationRequested)
				{
					return sh.ExitCode;
				}
			}
		}
		return -1;
	}

	/// <inheritdoc />
	public Task<int> ShellCmdHResAsync(string cmd, int timeout = 0)
		=> ShellCmdHResAsync(cmd, default, CancellationToken.None, timeout);

	/// <inheritdoc />
	public Task<int> ShellCmdHResAsync(string cmd, CancellationToken cancellationToken, int timeout = 0)
		=> ShellCmdHResAsync(cmd, default, cancellationToken, timeout);

	/// <inheritdoc />
	public async Task<int> ShellCmdHResAsync(string cmd, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
	{
		if (string.IsNullOrEmpty(cmd))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
		}

		using var sh = GetShell();
		if (sh != null)
		{
			if (shellDataEventHandler != null)
			{
				sh.ErrorEventHandler += shellDataEventHandler;
				sh.OutputEventHandler += shellDataEventHandler;
			}
			using (cancellationToken.Register(() =>
			{
				if (!sh.HasExited)
				{
					sh.Kill();
				}
			}))
			{
				bool res = sh.Start(cmd, true);
				if (res)
				{
					// The same exit-code rules as ShellCmdHRes, with the wait moved onto the
					// thread pool.
					res = await Task.Run(() => sh.WaitForExit(timeout == 0 ? CmdTimeout : timeout)).ConfigureAwait(false);
				}

				if (res && !cancellationToken.IsCancellationRequested)
				{
					return sh.ExitCode;
				}
			}
		}
		return -1;
	}

	/// <inheritdoc />
	public IEnumerable<string> ShellCmdStack(IEnumerable<string> cmdStack, int timeout = 0)
		=> ShellCmdStack(cmdStack, default, CancellationToken.None, timeout);

	/// <inheritdoc />
	public IEnumerable<string> ShellCmdStack(IEnumerable<string> cmdStack, CancellationToken cancellationToken, int timeout = 0)
		=> ShellCmdStack(cmdStack, default, cancellationToken, timeout);

	/// <inheritdoc />
	public IEnumerable<string> ShellCmdStack(IEnumerable<string> cmdStack, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
	{
		if (cmdStack == null || !cmdStack.Any())
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(cmdStack), typeof(IEnumerable<string>));
		}

		using var sh = GetShell();
		if (sh != null)
		{
			List<string> res = [];
			// "exit" is appended so the interactive shell ends after the last command and the
			// final WaitForExit can complete.
			var cmds = cmdStack.ToList();
			cmds.Add("exit");
			sh.ErrorEventHandler += (s, e) =>
			{
				lock (res)
				{
					res.Add(e.Data);
				}
			};
			sh.OutputEventHandler += (s, e) =>
			{
				lock (res)
				{
					res.Add(e.Data);
				}
			};
			if (shellDataEventHandler != null)
			{
				sh.ErrorEventHandler += shellDataEventHandler;
				sh.OutputEventHandler += shellDataEventHandler;
			}

			// Unlike ShellCmd, the shell starts with no command, and the commands are written one
			// at a time.
			if (sh.Start())
			{
				using (cancellationToken.Register(() =>
				{
					if (!sh.HasExited)
					{
						sh.Kill();
					}
				}))
				{
					int count = -1;
					bool done;
					for (int i = 0; i < cmds.Count; i++)
					{
						if (cancellationToken.IsCancellationRequested)
						{
							break;
						}

						// Before each write, the loop waits for output to go quiet: one 150 ms
						// wait after each change in res.Count. Trace: count -1 and res.Count 0, so
						// count becomes 0 and it waits; on the next pass res.Count is still 0, so
						// done is set. Output that keeps arriving keeps it waiting.
						count = -1;
						done = false;
						while (!done && !cancellationToken.IsCancellationRequested)
						{
							if (count == res.Count)
							{
								done = true;
							}
							else
							{
								count = res.Count;
								_ = sh.WaitForExit(150);
							}
						}

						// If the shell has already ended, for example because a command exited it,
						// the remaining commands are not sent.
						if (sh.HasExited)
						{
							break;
						}

						sh.WriteLine(cmds[i]);
					}

					// The final wait uses the timeout given, or CmdTimeout for 0. Cancellation or
					// a failed wait returns an empty list.
					if (sh.WaitForExit(timeout == 0 ? CmdTimeout : timeout) && !cancellationToken.IsCancellationRequested)
					{
						// Drops the last line when it ends with "exit", which removes the echo of
						// the appended command.
						if(res.Count > 0 && res[^1].EndsWith("exit", StringComparison.Ordinal))
						{
							res.RemoveAt(res.Count - 1);
						}
						return res;
					}
				}
			}
		}
		return [];
	}

	/// <inheritdoc />
	public Task<IEnumerable<string>> ShellCmdStackAsync(IEnumerable<string> cmdStack, int timeout = 0)
		=> ShellCmdStackAsync(cmdStack, default, CancellationToken.None, timeout);

	/// <inheritdoc />
	public Task<IEnumerable<string>> ShellCmdStackAsync(IEnumerable<string> cmdStack, CancellationToken cancellationToken, int timeout = 0)
		=> ShellCmdStackAsync(cmdStack, default, cancellationToken, timeout);

	/// <inheritdoc />
	public async Task<IEnumerable<string>> ShellCmdStackAsync(IEnumerable<string> cmdStack, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
	{
		if (cmdStack == null || !cmdStack.Any())
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(cmdStack), typeof(IEnumerable<string>));
		}

		using var sh = GetShell();
		if (sh != null)
		{
			List<string> res = [];
			var cmds = cmdStack.ToList();
			cmds.Add("exit");
			sh.ErrorEventHandler += (s, e) =>
			{
				lock (res)
				{
					res.Add(e.Data);
				}
			};
			sh.OutputEventHandler += (s, e) =>
			{
				lock (res)
				{
					res.Add(e.Data);
				}
			};
			if (shellDataEventHandler != null)
			{
				sh.ErrorEventHandler += shellDataEventHandler;
				sh.OutputEventHandler += shellDataEventHandler;
			}

			if (sh.Start())
			{
				using (cancellationToken.Register(() =>
				{
					if (!sh.HasExited)
					{
						sh.Kill();
					}
				}))
				{
					int count = -1;
					bool done;
					for (int i = 0; i < cmds.Count; i++)
					{
						if (cancellationToken.IsCancellationRequested)
						{
							break;
						}

						count = -1;
						done = false;
						while (!done && !cancellationToken.IsCancellationRequested)
						{
							if (count == res.Count)
							{
								done = true;
							}
							else
							{
								count = res.Count;
								// Each 150 ms quiet-period wait runs on the thread pool.
								_ = await Task.Run(() => sh.WaitForExit(150)).ConfigureAwait(false);
							}
						}

						if (sh.HasExited)
						{
							break;
						}

						// Each command is written asynchronously with the token.
						await sh.WriteLineAsync(cmds[i], cancellationToken).ConfigureAwait(false);
					}

					if (await Task.Run(() => sh.WaitForExit(timeout == 0 ? CmdTimeout : timeout)).ConfigureAwait(false) && !cancellationToken.IsCancellationRequested)
					{
						if (res[^1].EndsWith("exit", StringComparison.Ordinal))
						{
							res.RemoveAt(res.Count - 1);
						}
						return res;
					}
				}
			}
		}
		return [];
	}

	/// <inheritdoc/>
	public bool Sideload(string localPath, CancellationToken cancellationToken = default) => Sideload(localPath, false, null, cancellationToken);

	/// <inheritdoc/>
	public bool Sideload(string localPath, bool rescue, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		if (!File.Exists(localPath))
		{
			throw ExFactory.FileNotFound(localPath);
		}

		var fi = new FileInfo(localPath);

		using var channel = GetChannel(-1);
		// The service is "sideload-host:<size>:65536" or "rescue-install:<size>:65536", formatted
		// invariantly. Example: a 200000-byte file gives "sideload-host:200000:65536".
		if (channel != null && channel.Open(Invariant($"{(rescue ? "rescue-install" : "sideload-host")}:{fi.Length}") + Invariant($":{CMAX}")))
		{
			// The message starts in Verifying with 0 bytes sent, and the handler is notified once
			// before the first request.
			var msg = new TransferMessage(TransferMode.Sideload, ID, fi.FullName, null, TransferState.Verifying, fi.Length, 0);
			transferEventHandler?.Invoke(ID, new FileTransferEventArgs(ID, msg));

			try
			{
				long lb;
				long tb = 0;
				Span<byte> buffer = new byte[CMAX];
				int amount;

				using var stream = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
				// Each request from the device is exactly 8 bytes. A shorter read ends the loop as
				// an error, or as a cancel if the token fired.
				while (!cancellationToken.IsCancellationRequested && channel.Read(buffer[0..8]) == 8)
				{
					if (buffer.GetUInt64LE() == SE_DONE)
					{
						msg.UpdateState(TransferState.Done);
						transferEventHandler?.Invoke(ID, new FileTransferEventArgs(ID, msg));
						return true;
					}
					else if (buffer.GetUInt64LE() == SE_FAIL)
					{
						break;
					}

					// Any other request is 8 ASCII decimal digits naming a block, and the offset
					// is that number times 65536. Example: "00000003" gives 196608.
					lb = Convert.ToInt64(Helper.UTF8.GetString(buffer[0..8]), 10) * CMAX;

					// A request at or past the end of the file, or a seek that lands elsewhere,
					// ends the loop.
					if (lb >= stream.Length || stream.Seek(lb, SeekOrigin.Begin) != lb)
					{
						break;
					}

					// The last block is shortened to the bytes left. Example: a 200000-byte file
					// with block 3 sends 200000 − 196608 = 3392 bytes; every other block is a full
					// 65536.
					amount = (lb + CMAX) > stream.Length ? (int)(stream.Length - lb) : CMAX;
					if (stream.Read(buffer[0..amount]) != amount)
					{
						break;
					}
					channel.Write(buffer[0..amount]);
					
					// tb counts every byte sent, including blocks the device asks for again, so it
					// can exceed the file length. When block 0 is requested while the message
					// already reads Done, tb restarts at 0 and the state becomes Installing.
					tb += amount;
					msg.UpdateProgress(tb);
					if ((lb == 0) && (msg.State == TransferState.Done))
					{
						tb = lb;
						msg.UpdateState(TransferState.Installing);
					}
				}
				// Reaching this point means the loop ended without SE_DONE, so the result is
				// either a cancel or an error.
				if (cancellationToken.IsCancellationRequested)
				{
					msg.UpdateState(TransferState.Canceled);
				}
				else
				{
					msg.UpdateState(TransferState.Error);
				}
			}
			catch(InvalidOperationException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (IOException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (NotSupportedException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (UnauthorizedAccessException)
			{
				msg.UpdateState(TransferState.Error);
			}
			// The final state is reported once on every non-success path that went through an
			// opened channel.
			transferEventHandler?.Invoke(ID, new FileTransferEventArgs(ID, msg));
		}
		else if (!rescue && fi.Length <= int.MaxValue)
		{
			// The legacy protocol is used only when the host-mode channel could not be opened, the
			// call is not a rescue install and the size fits in an int.
			return SideloadLegacy(localPath, transferEventHandler, cancellationToken);
		}
		// A rescue install whose channel didn't open, or a file too large for the legacy protocol,
		// returns false without notifying the handler.
		return false;
	}

	/// <inheritdoc/>
	public Task<bool> SideloadAsync(string localPath, CancellationToken cancellationToken = default) => SideloadAsync(localPath, false, null, cancellationToken);

	/// <inheritdoc/>
	public async Task<bool> SideloadAsync(string localPath, bool rescue, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		if (!File.Exists(localPath))
		{
			throw ExFactory.FileNotFound(localPath);
		}

		var fi = new FileInfo(localPath);

		using var channel = GetChannel(-1);
		if (channel != null && await channel.OpenAsync(Invariant($"{(rescue ? "rescue-install" : "sideload-host")}:{fi.Length}") + Invariant($":{CMAX}")).ConfigureAwait(false))
		{
			var msg = new TransferMessage(TransferMode.Sideload, ID, fi.FullName, null, TransferState.Verifying, fi.Length, 0);
			transferEventHandler?.Invoke(ID, new FileTransferEventArgs(ID, msg));

			try
			{
				long lb;
				long tb = 0;
				Memory<byte> buffer = new byte[CMAX];
				int amount;

				using (var stream = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// The token goes into every await. The extra OperationCanceledException catch
					// below reports a cancellation thrown by those calls as Canceled instead of
					// Error.
					while (await channel.ReadAsync(buffer[0..8], cancellationToken).ConfigureAwait(false) == 8)
					{
						if (buffer.Span.GetUInt64LE() == SE_DONE)
						{
							msg.UpdateState(TransferState.Done);
							transferEventHandler?.Invoke(ID, new FileTransferEventArgs(ID, msg));
							return true;
						}
						else if (buffer.Span.GetUInt64LE() == SE_FAIL)
						{
							break;
						}

						lb = Convert.ToInt64(Helper.UTF8.GetString(buffer[0..8].Span), 10) * CMAX;

						if (lb >= stream.Length || stream.Seek(lb, SeekOrigin.Begin) != lb)
						{
							break;
						}

						amount = (lb + CMAX) > stream.Length ? (int)(stream.Length - lb) : CMAX;
						if (await stream.ReadAsync(buffer[0..amount], cancellationToken).ConfigureAwait(false) != amount)
						{
							break;
						}
						await channel.WriteAsync(buffer[0..amount], cancellationToken).ConfigureAwait(false);

						tb += amount;
						msg.UpdateProgress(tb);
						if ((lb == 0) && (msg.State == TransferState.Done))
						{
							tb = lb;
							msg.UpdateState(TransferState.Installing);
						}
					}
				}
				if (cancellationToken.IsCancellationRequested)
				{
					msg.UpdateState(TransferState.Canceled);
				}
				else
				{
					msg.UpdateState(TransferState.Error);
				}
			}
			catch (InvalidOperationException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (IOException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (NotSupportedException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (OperationCanceledException)
			{
				msg.UpdateState(TransferState.Canceled);
			}
			catch (UnauthorizedAccessException)
			{
				msg.UpdateState(TransferState.Error);
			}
			transferEventHandler?.Invoke(ID, new FileTransferEventArgs(ID, msg));
		}
		else if (!rescue && fi.Length <= int.MaxValue)
		{
			return await SideloadLegacyAsync(localPath, transferEventHandler, cancellationToken).ConfigureAwait(false);
		}
		return false;
	}

	/// <inheritdoc/>
	public bool SideloadLegacy(string localPath, CancellationToken cancellationToken = default) => SideloadLegacy(localPath, null, cancellationToken);

	/// <inheritdoc/>
	public bool SideloadLegacy(string localPath, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		if (!File.Exists(localPath))
		{
			throw ExFactory.FileNotFound(localPath);
		}

		var fi = new FileInfo(localPath);
		// The legacy service sends the size as an int, so larger files are rejected before any
		// channel is opened.
		if (fi.Length > int.MaxValue)
		{
			throw ExFactory.ArgumentOutOfRange(nameof(localPath), Invariant($"The provided file is too large! Max size is {int.MaxValue}."));
		}

		// Starts in Pending, unlike Sideload, which starts in Verifying.
		var msg = new TransferMessage(TransferMode.Sideload, ID, fi.FullName, null, TransferState.Pending, fi.Length, 0);
		if (transferEventHandler != null)
		{
			transferEventHandler.Invoke(ID, new FileTransferEventArgs(ID, msg));
		}

		using var channel = GetChannel(-1);
		// The service is "sideload:<size>" with no block size, and the whole file is streamed in
		// order.
		if (channel != null && channel.Open(Invariant($"sideload:{(int)fi.Length}")))
		{
			try
			{
				Span<byte> buffer = new byte[CMAX];
				int total = 0;
				int amount;

				using var stream = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
				while (!cancellationToken.IsCancellationRequested && total < stream.Length)
				{
					// Each chunk is the smaller of 65536 and the bytes left. Example: a
					// 150000-byte file is sent as 65536, 65536 and 18928.
					amount = (stream.Length - total) > CMAX ? CMAX : (int)stream.Length - total;
					if (stream.Read(buffer[0..amount]) != amount)
					{
						break;
					}

					channel.Write(buffer[0..amount]);

					total += amount;
					msg.UpdateProgress(total);
				}
				// Cancellation is checked first. Success then needs the whole file sent and a
				// reply of at least 4 bytes whose first four, read little-endian, match the
				// expected constant.
				if (cancellationToken.IsCancellationRequested)
				{
					msg.UpdateState(TransferState.Canceled);
				}
				else if (total == stream.Length && channel.Read(buffer) >= 4 && buffer.GetUInt32LE() == 0x59_41_4B_4F) //OKAY in hex
				{
					msg.UpdateState(TransferState.Done);
					if (transferEventHandler != null)
					{
						transferEventHandler.Invoke(ID, new FileTransferEventArgs(ID, msg));
					}
					return true;
				}
				else
				{
					msg.UpdateState(TransferState.Error);
				}
			}
			catch (InvalidOperationException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (IOException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (NotSupportedException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (UnauthorizedAccessException)
			{
				msg.UpdateState(TransferState.Error);
			}
		}
		else
		{
			// A channel that could not be opened is reported as Error through the single
			// notification below.
			msg.UpdateState(TransferState.Error);
		}

		if (transferEventHandler != null)
		{
			transferEventHandler.Invoke(ID, new FileTransferEventArgs(ID, msg));
		}
		return false;
	}

	/// <inheritdoc/>
	public Task<bool> SideloadLegacyAsync(string localPath, CancellationToken cancellationToken = default) => SideloadLegacyAsync(localPath, null, cancellationToken);

	/// <inheritdoc/>
	public async Task<bool> SideloadLegacyAsync(string localPath, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
		}

		if (!File.Exists(localPath))
		{
			throw ExFactory.FileNotFound(localPath);
		}

		var fi = new FileInfo(localPath);
		if (fi.Length > int.MaxValue)
		{
			throw ExFactory.ArgumentOutOfRange(nameof(localPath), Invariant($"The provided file is too large! Max size is {int.MaxValue}."));
		}

		var msg = new TransferMessage(TransferMode.Sideload, ID, fi.FullName, null, TransferState.Pending, fi.Length, 0);
		transferEventHandler?.Invoke(ID, new FileTransferEventArgs(ID, msg));

		using var channel = GetChannel(-1);
		if (channel != null && await channel.OpenAsync(Invariant($"sideload:{(int)fi.Length}")).ConfigureAwait(false))
		{
			try
			{
				int total = 0;
				Memory<byte> buffer = new byte[CMAX];

				using (var stream = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// No explicit token check happens inside the loop; cancellation acts through
					// the awaited calls.
					while (total < stream.Length)
					{
						var amount = (stream.Length - total) > CMAX ? CMAX : (int)stream.Length - total;
						if (await stream.ReadAsync(buffer[0..amount], cancellationToken).ConfigureAwait(false) != amount)
						{
							break;
						}

						await channel.WriteAsync(buffer[0..amount], cancellationToken).ConfigureAwait(false);

						total += amount;
						msg.UpdateProgress(total);
					}
					if (cancellationToken.IsCancellationRequested)
					{
						msg.UpdateState(TransferState.Canceled);
					}
					else if (total == stream.Length && (await channel.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) >= 4 && buffer.Span.GetUInt32LE() == 0x59_41_4B_4F) //OKAY in hex
					{
						msg.UpdateState(TransferState.Done);
						transferEventHandler?.Invoke(ID, new FileTransferEventArgs(ID, msg));
						return true;
					}
					else
					{
						msg.UpdateState(TransferState.Error);
					}
				}
			}
			catch (InvalidOperationException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (IOException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (NotSupportedException)
			{
				msg.UpdateState(TransferState.Error);
			}
			catch (OperationCanceledException)
			{
				msg.UpdateState(TransferState.Canceled);
			}
			catch (UnauthorizedAccessException)
			{
				msg.UpdateState(TransferState.Error);
			}
		}
		else
		{
			msg.UpdateState(TransferState.Error);
		}
		transferEventHandler?.Invoke(ID, new FileTransferEventArgs(ID, msg));
		return false;
	}

	/// <inheritdoc/>
	public bool TcpIp(int port)
	{
		using var channel = GetChannel(-1);
		// The port goes into the service string with invariant formatting, e.g. "tcpip:5555".
		if (channel != null && channel.Open(Invariant($"tcpip:{port}")))
		{
			Span<byte> tdata = new byte[DMAX];
			int amount;
			if ((amount = channel.Read(tdata)) > 0 && channel.OutputEncoding.GetString(tdata[0..amount]).Trim().StartsWith("restarting", StringComparison.OrdinalIgnoreCase))
			{
				//When switching to TCP mode ADB connection becomes offline first!
				SetOffline(true);
				return true;
			}
		}
		return false;
	}

	/// <inheritdoc/>
	public bool TcpIp(int port, out string? deviceID)
	{
		// req stays false until TcpIp(port) succeeds, so the request is retried for each candidate
		// address until it is accepted, and it is never sent again afterwards.
		bool req = false;
		var ips = Device.GetIPs();
		// Only tried in an ADB state and when the device reports at least one interface address.
		if (LastState.IsADB() && ips.Any())
		{
			using var bridge = ADBridge.CreateFrom(this);
			foreach (var ip in ips)
			{
				// Only interfaces whose names start with wlan or eth are used, and of those only
				// valid IPv4 addresses.
				if (ip.Item1.StartsWith("wlan", StringComparison.OrdinalIgnoreCase) || ip.Item1.StartsWith("eth", StringComparison.OrdinalIgnoreCase))
				{
					foreach (var address in ip.Item2)
					{
						if (address.IsValid() && address.AddressFamily == AddressFamily.InterNetwork)
						{
							if (!req)
							{
								req = TcpIp(port);
							}

							// The first address the bridge connects to wins, and the new id is
							// "<address>:<port>".
							if (req && bridge.Connect(address, port))
							{
								deviceID = Invariant($"{address}:{port}");
								return true;
							}
						}
					}
				}
			}
		}
		// No connection gives null and false. If req became true, the device was still told to
		// switch to TCP mode.
		deviceID = null;
		return false;
	}

	/// <inheritdoc/>
	public bool Uninstall(string package, bool keepData = false)
	{
		if (string.IsNullOrEmpty(package))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
		}

		// Validation happens here; the removal itself is delegated to the package manager.
		return Device.Manager.PackageManager.Uninstall(package, keepData);
	}

	/// <inheritdoc/>
	public Task<bool> UninstallAsync(string package, bool keepData = false)
	{
		if (string.IsNullOrEmpty(package))
		{
			throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
		}

		// Same delegation as Uninstall, returning the package manager's task directly.
		return Device.Manager.PackageManager.UninstallAsync(package, keepData);
	}

	/// <inheritdoc/>
	public bool UnRoot()
	{
		using var channel = GetChannel(-1);
		if (channel != null && channel.Open("unroot:"))
		{
			Span<byte> tdata = new byte[DMAX];
			int amount;
			if ((amount = channel.Read(tdata)) > 0 && channel.OutputEncoding.GetString(tdata[0..amount]).Trim().StartsWith("restarting", StringComparison.OrdinalIgnoreCase))
			{
				//When switching to adbd ADB connection becomes offline first!
				SetOffline(true);
				return true;
			}
		}
		return false;
	}

	/// <inheritdoc/>
	public bool Usb()
	{
		using var channel = GetChannel(-1);
		// The same "restarting" reply check as Root, UnRoot and TcpIp.
		if (channel != null && channel.Open("usb:"))
		{
			Span<byte> tdata = new byte[DMAX];
			int amount;
			if ((amount = channel.Read(tdata)) > 0 && channel.OutputEncoding.GetString(tdata[0..amount]).Trim().StartsWith("restarting", StringComparison.OrdinalIgnoreCase))
			{
				//When switching to USB mode ADB connection becomes offline first!
				SetOffline(true);
				return true;
			}
		}
		return false;
	}

	/// <inheritdoc/>
	public bool Usb(out string? deviceID)
	{
		// The serial is read before switching, because Usb() itself calls SetOffline(true). An
		// empty serial skips the switch entirely.
		string sn = Device.BuildProperties.Get("ro.serialno");
		if (!string.IsNullOrEmpty(sn) && Usb())
		{
			deviceID = sn;
			return true;
		}
		deviceID = null;
		return false;
	}

	/// <inheritdoc />
	public IEnumerable<string> Verity(DMVerity mode)
	{
		using var channel = GetChannel(-1);
		// The service is the mode's enum string followed by "-verity:". Enumeration is deferred
		// and lines are split as in RescueGetProp.
		if (channel?.Open($"{mode.GetEnumString()}-verity:") ?? false)
		{
			var res = string.Empty;
			var buffer = new byte[DMAX];
			int amount;
			while ((amount = channel.Read(buffer, 0, DMAX)) > 0)
			{
				res += channel.OutputEncoding.GetString(buffer, 0, amount);
				var lines = Helper.FixLine(res).Split('\n');
				for (int i = 0; i < lines.Length - 1; i++)
				{
					yield return lines[i];
				}
				res = lines[^1];
			}
			if (!string.IsNullOrEmpty(res))
			{
				yield return res;
			}
		}
	}

	/// <inheritdoc/>
	public void WaitForDevice(CancellationToken cancellationToken)
	{
		// Waits for any transport to reach the Device state.
		WaitFor(Transport.Any, DeviceState.Device, cancellationToken);
	}

	/// <inheritdoc/>
	public abstract IChannel GetChannel();

	/// <inheritdoc/>
	public abstract IChannel GetChannel(int timeout);

	/// <inheritdoc/>
	public abstract IFramebuffer GetFramebuffer();

	/// <inheritdoc/>
	public abstract IShell GetShell();

	/// <inheritdoc/>
	public abstract string GetDevPath();

	/// <inheritdoc/>
	public abstract string GetSerial();

	/// <inheritdoc/>
	public abstract DeviceState GetState();

	/// <inheritdoc/>
	public abstract Transport GetTransport();

	/// <inheritdoc/>
	public abstract bool Reconnect(Reconnect mode);

	/// <inheritdoc/>
	public abstract IEnumerable<string> Reverse(string? args, FRPortType remotePortType, string? remotePort, FRPortType localPortType, string? localPort);

	/// <inheritdoc/>
	public abstract void WaitFor(Transport transport, DeviceState state, CancellationToken cancellationToken);

	/// <inheritdoc/>
	internal abstract void SetOffline(bool forceScan);

	#endregion methods
}
