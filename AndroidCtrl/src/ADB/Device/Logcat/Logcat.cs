using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrl.Internal;

namespace AndroidCtrl.ADB.Device.Logcat
{
	/// <summary>
	/// The logcat.
	/// </summary>
	public sealed class Logcat
	{
		private readonly IADBClient _adb;

		/// <summary>
		/// Initializes a new instance of the <see cref="Logcat" /> class.
		/// </summary>
		/// <param name="adb">The ADB client.</param>
		internal Logcat(IADBClient adb)
		{
			_adb = adb;
		}

		/// <summary>
		/// Parses the log.
		/// </summary>
		/// <param name="rawData">The raw data.</param>
		/// <param name="longLine">If set to <c>true</c> [long line].</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullOrEmptyException">Exception if the parameter is null or empty.</exception>
		public IEnumerable<ILogEntry> ParseLog(IEnumerable<string>? rawData, bool longLine = true)
		{
			if (rawData is null || !rawData.Any())
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(rawData), typeof(IEnumerable<string>));
			}

			if (longLine)
			{
				var matches = Regex.Matches(string.Join("\r\n", rawData.ToArray()), @"\[\s{0,}(?<DATE>[0-9\-]{1,})\s{1,}(?<TIME>[0-9\:\.]{1,})\s{1,}(?<PID>[0-9]{1,}):\s{0,}(?<TID>[0-9]{1,})\s{1,}(?<TYPE>(D|E|F|I|S|V|W){1})\/(?<NAME>.*?)\s{0,}\]\r{0,}\n{0,}(?<INFO>.*?)((\r{1,}\n{1,}){1,}|$)", RegexOptions.IgnoreCase);

				foreach (Match match in matches)
				{
					if (!string.IsNullOrEmpty(match.Groups["TYPE"].Value) && !string.IsNullOrEmpty(match.Groups["PID"].Value))
					{
						yield return new LogEntry(match.Groups["TYPE"].Value, match.Groups["NAME"].Value, match.Groups["PID"].Value, match.Groups["INFO"].Value, match.Groups["TID"].Value, string.Join(' ', match.Groups["DATE"].Value, match.Groups["TIME"].Value));
					}
				}
			}
			else
			{
				foreach (string line in rawData)
				{
					// DATE_-_TIME_PID_TID_TYPE_NAME: INFO
					var matches = Regex.Match(line, @"^(?<DATE>[0-9\-]{1,})\s{1,}(?<TIME>[0-9\:\.]{1,})\s{1,}(?<PID>[0-9]{1,})\s{1,}(?<TID>[0-9]{1,})\s{1,}(?<TYPE>(D|E|F|I|S|V|W){1})\s{1,}(?<NAME>.*?)\s{0,}:\s{0,}(?<INFO>.*?)$", RegexOptions.IgnoreCase).Groups;

					if (!string.IsNullOrEmpty(matches["TYPE"].Value) && !string.IsNullOrEmpty(matches["PID"].Value))
					{
						yield return new LogEntry(matches["TYPE"].Value, matches["NAME"].Value, matches["PID"].Value, matches["INFO"].Value);
					}
				}
			}
		}

		/// <summary>
		/// Parses the log file.
		/// </summary>
		/// <param name="localFile">The local file.</param>
		/// <param name="longLine">If set to <c>true</c> [long line].</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullOrEmptyException">Exception if the parameter is null or empty.</exception>
		/// <exception cref="FileNotFoundException">Exception if the file not found.</exception>
		public IEnumerable<ILogEntry> ParseLogFile(string localFile, bool longLine)
		{
			if (string.IsNullOrEmpty(localFile))
			{
				throw ExFactory.ArgumentNullOrEmpty(nameof(localFile), typeof(string));
			}

			if (!File.Exists(localFile))
			{
				throw ExFactory.FileNotFound(localFile);
			}

			int bytesRead;
			long total = 0;

			using var fs = new FileStream(localFile, FileMode.Open, FileAccess.Read);

			var bytes = new byte[fs.Length];

			while ((bytesRead = fs.Read(bytes, (int)total, (int)(fs.Length - total))) > 0)
			{
				total += bytesRead;
			}

			var srteam = Helper.UTF8.GetString(bytes).Split(Helper.SPLIT_CRLF, StringSplitOptions.None);

			return ParseLog(srteam, longLine);
		}

		/// <summary>
		/// Raws the log.
		/// </summary>
		/// <param name="longLine">If set to <c>true</c> [long line].</param>
		/// <returns></returns>
		public IEnumerable<string> RawLog(bool longLine = true)
		{
			return _adb.ShellCmd("logcat -d" + (longLine ? " -v long" : string.Empty), -1);
		}

		/// <summary>
		/// Enables logcat in realtime mode.
		/// </summary>
		/// <param name="args">The args.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Exception if the parameter is null.</exception>
		public IShell? RealTime(string args)
		{
			if (args == null)
			{
				throw ExFactory.ArgumentNull(nameof(args), typeof(string));
			}

			var res = _adb.GetShell();

			if (res != null && res.Start())
			{
				res.WriteLine("export ANDROID_LOG_TAGS='" + args.Replace("'", "'\\''") + "'; exec logcat");
				return res;
			}

			return null;
		}

		/// <summary>
		/// Dumps the logcat to the local file.
		/// </summary>
		/// <param name="localFilePath">The local file path.</param>
		/// <param name="longLine">If set to <c>true</c> [long line].</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullOrEmptyException">Exception if the parameter is null or empty.</exception>
		public bool ToLocalFile(string localFilePath, bool longLine = true)
		{
			if (string.IsNullOrEmpty(localFilePath))
			{
				throw ExFactory
					.ArgumentNullOrEmpty(nameof(localFilePath), typeof(string));
			}

			IEnumerable<string> ret = RawLog(longLine);

			if (ret.Any())
			{
				var fi = new FileInfo(localFilePath);

				if (fi.Exists)
				{
					fi.Delete();
				}

				fi.Refresh();

				using (var fs = fi.Create())
				{
					fs.Write(Helper.UTF8.GetBytes(string.Join("\r\n", ret.ToArray())).AsSpan());
					fs.Flush(true);
				}
				fi.Refresh();
				return fi.Exists;
			}

			return false;
		}

		/// <summary>
		/// Dumps the logcat to the remote file.
		/// </summary>
		/// <param name="remoteFilePath">The remote file path.</param>
		/// <param name="longLine">If set to <c>true</c> [long line].</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullOrEmptyException">Exception if the parameter is null or empty.</exception>
		public bool ToRemoteFile(string remoteFilePath, bool longLine = true)
		{
			if (string.IsNullOrEmpty(remoteFilePath))
			{
				throw ExFactory
					.ArgumentNullOrEmpty(nameof(remoteFilePath), typeof(string));
			}

			return _adb.ShellCmdHRes("logcat -d" + (longLine ? " -v long" : string.Empty) + " > " + UPath.AdjustFile(remoteFilePath), -1) == 0;
		}
	}
}
