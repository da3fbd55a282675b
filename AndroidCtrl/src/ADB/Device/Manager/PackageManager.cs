using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;

namespace AndroidCtrl.ADB.Device.Manager
{

	/// <summary>
	/// The Package manager.
	/// </summary>
	public sealed class PackageManager
	{
		private readonly IADBClient _adb;

		/// <summary>
		/// Initializes a new instance of the <see cref="PackageManager" /> class.
		/// </summary>
		/// <param name="adb">The ADB.</param>
		internal PackageManager(IADBClient adb)
		{
			_adb = adb;
		}

		/// <summary>
		/// Blocks the specified package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="userID">The user ID.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Exception if the parameter is null or empty.</exception>
		public bool Block(string package, string? userID = null)
		{
			if (string.IsNullOrEmpty(package))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
			}

			return string.IsNullOrEmpty(userID)
				? _adb.ShellCmdHRes("pm block " + ToolBox.Quote(package)) == 0
				: _adb.ShellCmdHRes("pm block --user " + ToolBox.Quote(userID) + " " + ToolBox.Quote(package)) == 0;
		}

		/// <summary>
		/// Clears the specified package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="userID">The user ID.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Exception if the parameter is null or empty.</exception>
		public bool Clear(string package, string? userID = null)
		{
			if (string.IsNullOrEmpty(package))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
			}

			return string.IsNullOrEmpty(userID)
				? _adb.ShellCmdHRes(GetManager() + " clear " + ToolBox.Quote(package)) == 0
				: _adb.ShellCmdHRes($"{GetManager()} clear --user {ToolBox.Quote(userID)} {ToolBox.Quote(package)}") == 0;
		}

		/// <summary>
		/// Disables the specified package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="userID">The user ID.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Exception if the parameter is null or empty.</exception>
		public bool Disable(string package, string? userID = null)
		{
			if (string.IsNullOrEmpty(package))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
			}

			return string.IsNullOrEmpty(userID)
				? (_adb.UseSu ? _adb.Device.Su.ShellCmdHRes(GetManager() + " disable " + ToolBox.Quote(package)) : _adb.ShellCmdHRes(GetManager() + " disable " + ToolBox.Quote(package))) == 0
				: (_adb.UseSu ? _adb.Device.Su.ShellCmdHRes($"{GetManager()} disable --user {ToolBox.Quote(userID)} {ToolBox.Quote(package)}") : _adb.ShellCmdHRes($"{GetManager()} disable --user {ToolBox.Quote(userID)} {ToolBox.Quote(package)}")) == 0;
		}

		/// <summary>
		/// Disables the user of the specified package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="userID">The user ID.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Exception if the parameter is null or empty.</exception>
		public bool DisableUser(string package, string? userID = null)
		{
			if (string.IsNullOrEmpty(package))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
			}

			return string.IsNullOrEmpty(userID)
				? (_adb.UseSu ? _adb.Device.Su.ShellCmdHRes(GetManager() + " disable-user " + ToolBox.Quote(package)) : _adb.ShellCmdHRes(GetManager() + " disable-user " + ToolBox.Quote(package))) == 0
				: (_adb.UseSu ? _adb.Device.Su.ShellCmdHRes($"{GetManager()} disable-user --user {ToolBox.Quote(userID)} {ToolBox.Quote(package)}") : _adb.ShellCmdHRes($"{GetManager()} disable-user --user {ToolBox.Quote(userID)} {ToolBox.Quote(package)}")) == 0;
		}

		/// <summary>
		/// Disables until used of the specified package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="userID">The user ID.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Exception if the parameter is null or empty.</exception>
		public bool DisableUntilUsed(string package, string? userID = null)
		{
			if (string.IsNullOrEmpty(package))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
			}

			return string.IsNullOrEmpty(userID)
				? (_adb.UseSu ? _adb.Device.Su.ShellCmdHRes(GetManager() + " disable-until-used " + ToolBox.Quote(package)) : _adb.ShellCmdHRes(GetManager() + " disable-until-used " + ToolBox.Quote(package))) == 0
				: (_adb.UseSu ? _adb.Device.Su.ShellCmdHRes($"{GetManager()} disable-until-used --user {ToolBox.Quote(userID)} {ToolBox.Quote(package)}") : _adb.ShellCmdHRes($"{GetManager()} disable-until-used --user {ToolBox.Quote(userID)} {ToolBox.Quote(package)}")) == 0;
		}

		/// <summary>
		/// Dumps the package information.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Exception if the parameter is null or empty.</exception>
		public IEnumerable<string> Dump(string package)
		{
			if (string.IsNullOrEmpty(package))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
			}

			return _adb.ShellCmd(GetManager() + " dump " + ToolBox.Quote(package));
		}

		/// <summary>
		/// Enables the specified package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="userID">The user ID.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Exception if the parameter is null or empty.</exception>
		public bool Enable(string package, string? userID = null)
		{
			if (string.IsNullOrEmpty(package))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
			}

			return string.IsNullOrEmpty(userID)
				? (_adb.UseSu ? _adb.Device.Su.ShellCmdHRes(GetManager() + " enable " + ToolBox.Quote(package)) : _adb.ShellCmdHRes(GetManager() + " enable " + ToolBox.Quote(package))) == 0
				: (_adb.UseSu ? _adb.Device.Su.ShellCmdHRes($"{GetManager()} enable --user {ToolBox.Quote(userID)} {ToolBox.Quote(package)}") : _adb.ShellCmdHRes($"{GetManager()} enable --user {ToolBox.Quote(userID)} {ToolBox.Quote(package)}")) == 0;
		}

		/// <summary>
		/// Gets the default install location.
		/// </summary>
		/// <returns></returns>
		public InstallLocation GetInstallLocation()
		{
			IEnumerable<string> ret = _adb.ShellCmd(GetManager() + " get-install-location");

			return ret.Any()
				? ret.ElementAt(0).Trim().Substring(0, 1) switch
				{
					"0" => InstallLocation.Auto,
					"1" => InstallLocation.Internal,
					"2" => InstallLocation.External,
					_ => InstallLocation.Error,
				}

				: InstallLocation.Error;
		}

		/// <summary>
		/// Installs the package.
		/// </summary>
		/// <param name="packagePath">The package path on the device.</param>
		/// <param name="args">Further install arguments.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullOrEmptyException">Exception if the parameter is null or empty.</exception>
		/// <exception cref="ArgumentException">Exception if the package is not an APK.</exception>
		public bool Install(string packagePath, PackageInstallArgs args = PackageInstallArgs.None)
		{
			if (string.IsNullOrEmpty(packagePath))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(packagePath), typeof(string));
			}

			if (!packagePath.EndsWith(".apk", StringComparison.OrdinalIgnoreCase))
			{
				throw ExFactory.Argument(nameof(packagePath), "The provided package is no APK.");
			}

			return _adb.ShellCmdHRes($"{GetManager()} install {string.Join(' ', args.ToStringArray())} {UPath.AdjustFile(packagePath)}") == 0;
		}

		/// <summary>
		/// Asynchronously installs the package.
		/// </summary>
		/// <param name="packagePath">The package path on the device.</param>
		/// <param name="args">Further install arguments.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullOrEmptyException">Exception if the parameter is null or empty.</exception>
		/// <exception cref="ArgumentException">Exception if the package is not an APK.</exception>
		public async Task<bool> InstallAsync(string packagePath, PackageInstallArgs args = PackageInstallArgs.None)
		{
			if (string.IsNullOrEmpty(packagePath))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(packagePath), typeof(string));
			}

			if (!packagePath.EndsWith(".apk", StringComparison.OrdinalIgnoreCase))
			{
				throw ExFactory.Argument(nameof(packagePath), "The provided package is no APK.");
			}

			return await _adb.ShellCmdHResAsync($"{GetManager()} install {string.Join(' ', args.ToStringArray())} {UPath.AdjustFile(packagePath)}").ConfigureAwait(false) == 0;
		}

		/// <summary>
		/// List all features of the device.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> ListFeatures()
		{
			foreach (string line in _adb.ShellCmd(GetManager() + " list features"))
			{
				GroupCollection gc = Regex.Match(line, @"^\s{0,}feature:\s{0,}(?<FEATURE>.*?)$").Groups;

				if (!string.IsNullOrEmpty(gc["FEATURE"].Value))
				{
					yield return gc["FEATURE"].Value!;
				}
			}
		}

		/// <summary>
		/// Lists all instrumentation of the device or specific package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <returns></returns>
		public IEnumerable<IInstrumentation> ListInstrumentation(string? package = null)
		{
			string cmd = GetManager() + " list instrumentation -f";

			if (!string.IsNullOrEmpty(package))
			{
				cmd += " " + ToolBox.Quote(package!);
			}

			foreach (string line in _adb.ShellCmd(cmd))
			{
				GroupCollection gc = Regex.Match(line, @"^\s{0,}instrumentation:\s{0,}((?<PATH>.*?)=)?(?<ACTIVITY>.*?)\s{0,}\(target=(?<PACKAGE>.*?)\)$").Groups;

				if (!string.IsNullOrEmpty(gc["ACTIVITY"].Value) && !string.IsNullOrEmpty(gc["PACKAGE"].Value))
				{
					yield return new Instrumentation(gc["PATH"].Value, gc["ACTIVITY"].Value!, gc["PACKAGE"].Value!);
				}
			}
		}

		/// <summary>
		/// List all libraries of the device.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> ListLibraries()
		{
			foreach (string line in _adb.ShellCmd(GetManager() + " list libraries"))
			{
				GroupCollection gc = Regex.Match(line, @"^\s{0,}library:\s{0,}(?<PACKAGE>.*?)$").Groups;

				if (!string.IsNullOrEmpty(gc["PACKAGE"].Value))
				{
					yield return gc["PACKAGE"].Value!;
				}
			}
		}

		/// <summary>
		/// Lists all packages on device.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<IPackage> ListPackages()
		{
			return ListPackages(null, PackageListArgs.None);
		}

		/// <summary>
		/// Lists all packages on device.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <returns></returns>
		public IEnumerable<IPackage> ListPackages(string? package)
		{
			return ListPackages(package, PackageListArgs.None);
		}

		/// <summary>
		/// Lists all packages on device.
		/// </summary>
		/// <param name="args">The arguments.</param>
		/// <returns></returns>
		public IEnumerable<IPackage> ListPackages(PackageListArgs args)
		{
			return ListPackages(null, args);
		}

		/// <summary>
		/// Lists all packages on device.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="args">The arguments.</param>
		/// <returns></returns>
		public IEnumerable<IPackage> ListPackages(string? package, PackageListArgs args)
		{
			string cmd = GetManager() + " list packages -f";

			if (args.HasFlag(PackageListArgs.Disabled))
			{
				cmd += " -d";
			}

			if (args.HasFlag(PackageListArgs.Enabled))
			{
				cmd += " -e";
			}

			if (args.HasFlag(PackageListArgs.Installer))
			{
				cmd += " -i";
			}

			if (args.HasFlag(PackageListArgs.System))
			{
				cmd += " -s";
			}

			if (args.HasFlag(PackageListArgs.ThirdParty))
			{
				cmd += " -3";
			}

			if (args.HasFlag(PackageListArgs.Uninstalled))
			{
				cmd += " -u";
			}

			if (!string.IsNullOrEmpty(package))
			{
				cmd += " " + ToolBox.Quote(package!);
			}

			foreach (string line in _adb.ShellCmd(cmd))
			{
				var gc = Regex.Match(line, @"^\s{0,}package:\s{0,}(?<PATH>.*?apk)=(?<PACKAGE>.*?)(\s{1,}installer=(?<INSTALLER>.*?))?$", RegexOptions.IgnoreCase).Groups;

				if (!string.IsNullOrEmpty(gc["PATH"].Value) && !string.IsNullOrEmpty(gc["PACKAGE"].Value))
				{
					string inst = gc["INSTALLER"].Value!;
					yield return new Package(gc["PATH"].Value!, gc["PACKAGE"].Value!, inst == "null" ? null : inst);
				}
			}
		}

		/// <summary>
		/// Lists all permission groups.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> ListPermissionGroups()
		{
			foreach (string line in _adb.ShellCmd(GetManager() + " list permission-groups"))
			{
				GroupCollection gc = Regex.Match(line, @"^\s{0,}permission\s{1,}group:\s{0,}(?<GROUP>.*?)$").Groups;
				if (!string.IsNullOrEmpty(gc["GROUP"].Value))
				{
					yield return gc["GROUP"].Value!;
				}
			}
		}

		/// <summary>
		/// List all permissions.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<IPermission> ListPermissions()
		{
			var ret = _adb.ShellCmd(GetManager() + " list permissions -f");

			if (ret.Any())
			{
				foreach (Match match in Regex.Matches(string.Join("\r\n", ret.ToArray()), @"\s{0,}permission:\s{0,}(?<PERMISSION>.*?)\r{0,}\n{1,}\s{0,}package:\s{0,}(?<PACKAGE>.*?)\r{0,}\n{1,}\s{0,}label:\s{0,}(?<LABEL>.*?)\r{0,}\n{1,}\s{0,}description:\s{0,}(?<DESCRIPTION>.*?)(\r{0,}\n{1,}\s{0,}protectionLevel:\s{0,}(?<PROTECTIONLEVEL>.*?))?(\r{0,}\n{1,}|$)"))
				{
					if (!string.IsNullOrEmpty(match.Groups["PERMISSION"].Value) && !string.IsNullOrEmpty(match.Groups["PACKAGE"].Value))
					{
						yield return new Permission(match.Groups["PERMISSION"].Value, match.Groups["PACKAGE"].Value, match.Groups["LABEL"].Value, match.Groups["DESCRIPTION"].Value, match.Groups["PROTECTIONLEVEL"].Value);
					}
				}
			}
		}

		/// <summary>
		/// Gets the file path of an installed package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullOrEmptyException">Exception if the parameter is null or empty.</exception>
		public IEnumerable<AFileInfo> Path(string package)
		{
			if (string.IsNullOrEmpty(package))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
			}

			var ret = _adb.ShellCmd(GetManager() + " path " + ToolBox.Quote(package)).ToArray();
			if (ret != null && ret.Length > 0)
			{
				var packages = Regex.Matches(string.Join("\r\n", ret), @"^\s{0,}package:\s{0,}(?<PATH>.*?)\r?$", RegexOptions.Multiline).ToList();
				foreach (var pack in packages)
				{
					var pa = pack.Groups["PATH"].Value;
					if (pa != null && pa.Length > 0)
					{
						yield return new AFileInfo(_adb, pa);
					}
				}
			}
		}

		/// <summary>
		/// Sets the default install location.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <returns></returns>
		public bool SetInstallLocation(InstallLocation location)
		{
			return location != InstallLocation.Error && _adb.ShellCmdHRes(FormattableString.Invariant($"{GetManager()} set-install-location {(int)location}")) == 0;
		}

		/// <summary>
		/// Unblocks the specified package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="userID">The user ID.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullOrEmptyException">Exception if the parameter is null or empty.</exception>
		public bool Unblock(string package, string? userID = null)
		{
			if (string.IsNullOrEmpty(package))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
			}

			return string.IsNullOrEmpty(userID)
				? _adb.ShellCmdHRes(GetManager() + " unblock " + ToolBox.Quote(package)) == 0
				: _adb.ShellCmdHRes($"{GetManager()} unblock --user {ToolBox.Quote(userID)} {ToolBox.Quote(package)}") == 0;
		}

		/// <summary>
		/// Uninstalls the specified package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="keepData">If set to <c>true</c> [keep data].</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullOrEmptyException">Exception if the parameter is null or empty.</exception>
		public bool Uninstall(string package, bool keepData = false)
		{
			if (string.IsNullOrEmpty(package))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
			}

			return _adb.ShellCmdHRes($"{GetManager()} uninstall{(keepData ? " -k" : string.Empty)} {ToolBox.Quote(package)}") == 0;
		}

		/// <summary>
		/// Asynchronously uninstalls the specified package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="keepData">If set to <c>true</c> [keep data].</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullOrEmptyException">Exception if the parameter is null or empty.</exception>
		public async Task<bool> UninstallAsync(string package, bool keepData = false)
		{
			if (string.IsNullOrEmpty(package))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(package), typeof(string));
			}

			return await _adb.ShellCmdHResAsync($"{GetManager()} uninstall{(keepData ? " -k" : string.Empty)} {ToolBox.Quote(package)}").ConfigureAwait(false) == 0;
		}

		private string GetManager()
		{
			return _adb.Features.Contains("cmd") ? "cmd package" : "pm";
		}
	}
}
