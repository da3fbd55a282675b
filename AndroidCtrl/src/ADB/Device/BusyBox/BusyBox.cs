using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AndroidCtrl.ADB.Device.Shell;

namespace AndroidCtrl.ADB.Device.BusyBox
{
    using ExFactory = Internal.ExFactory;

    /// <summary>
    /// BusyBox is a software application that provides several Unix utilities in a single executable file. It runs in a variety of POSIX environments such as Linux, Android, and macOS, although many of the tools it provides are designed to work with interfaces provided by the Linux or Android kernel. BusyBox provides a fairly complete environment for any small or embedded system.
    /// <para>https://wiki.alpinelinux.org/wiki/Difference_in_BusyBox_between_distros</para>
    /// </summary>
    public sealed class BusyBox
    {
        #region Properties

        private readonly object syncFind = new();

        private Find _find;

        private readonly IADBClient _adb;

        /// <summary>
        /// Gets or sets the BusyBox absolute path on the device.
        /// The default value is 'busybox'
        /// </summary>
        /// <value>
        /// The binary path.
        /// </value>
        public string BinaryPath { get; set; } = "busybox";

        /// <summary>
        /// Indicates if BusyBox.
        /// </summary>
        /// <value>
        /// <c>true</c> if exists; otherwise, <c>false</c>.
        /// </value>
        public bool Exists => ShellCmdHRes("--help", 5000) == 0;

        private readonly object syncTar = new();

        private Tar _tar;
        #endregion Properties

        #region Constructor

        /// <summary>
        /// New instance
        /// </summary>
        /// <param name="adb"></param>
        internal BusyBox(IADBClient adb)
        {
            _adb = adb;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the version of BusyBox
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version
        {
            get
            {
                if (Exists)
                {
                    IEnumerable<string> lines = ShellCmd("--help", 5000);
                    if (lines.Any() && !string.IsNullOrEmpty(lines.First().Trim()))
                    {
                        string[] split = lines.First().Split(' ');
                        if (split.Length > 1)
                        {
                            return split[1];
                        }
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the find tools.
        /// </summary>
        /// <value>
        /// The find.
        /// </value>
        public Find Find
        {
            get
            {
                if (_find is null)
                {
                    lock (syncFind)
                    {
                        _find ??= new Find(_adb);
                    }
                }
                return _find;
            }
        }

        /// <summary>
        /// Gets the tar tools.
        /// </summary>
        /// <value>
        /// The tar.
        /// </value>
        public Tar Tar
        {
            get
            {
                if (_tar is null)
                {
                    lock (syncTar)
                    {
                        _tar ??= new Tar(_adb);
                    }
                }
                return _tar;
            }
        }
        #endregion Properties

        #region Methods

        #region HashFile

        /// <summary>
        /// Hashes the file on the device
        /// </summary>
        /// <param name="remotePath">The remote file path</param>
        /// <param name="hash">The hash mode</param>
        /// <returns>System.String.</returns>
        /// <exception cref="ArgumentNullOrEmptyException">remotePath</exception>
        public string HashFile(string remotePath, HashMode hash = HashMode.MD5)
        {
            if (string.IsNullOrEmpty(remotePath)) { throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string)); }
            IO.AFileInfo fInfo = _adb.Device.IO.FileInfo(remotePath);
            if (Exists && fInfo.Exists)
            {
                string cmd = hash switch
                {
                    HashMode.MD5 => $"md5sum {IO.UPath.AdjustFile(fInfo.FullName, IO.QuoteMode.Double)}",
                    HashMode.SHA1 => $"sha1sum {IO.UPath.AdjustFile(fInfo.FullName, IO.QuoteMode.Double)}",
                    HashMode.SHA256 => $"sha256sum {IO.UPath.AdjustFile(fInfo.FullName, IO.QuoteMode.Double)}",
                    HashMode.SHA384 => $"sha384sum {IO.UPath.AdjustFile(fInfo.FullName, IO.QuoteMode.Double)}",
                    HashMode.SHA512 => $"sha512sum {IO.UPath.AdjustFile(fInfo.FullName, IO.QuoteMode.Double)}",
                    _ => null,
                };

                IEnumerable<string> ret = ShellCmd(cmd, -1);
                if (ret.Any())
                {
                    string line = ret.Reverse().First().Trim();
                    if (!Regex.IsMatch(line, @"(permission\s{1,}denied|operation\s{1,}not\s{1,}permitted|not\s{1,}found|no\s{1,}such\s{1,}file\s{1,}or\s{1,}directory|no\s{1,}process\s{1,}found)",
                        RegexOptions.IgnoreCase))
                    {
                        return Regex.Match(line, @"^(?<HASH>.*?)\s{1,}(?<NAME>.*?)$").Groups["HASH"].Value;
                    }
                }
            }
            return null;
        }
        #endregion HashFile

        #region HexDump

        /// <summary>
        /// Returns the hex data of the specified file
        /// </summary>
        /// <param name="remotePath">The remote path.</param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <returns></returns>
        public IEnumerable<string> HexDump(string remotePath, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(remotePath)) { throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string)); }
            if (Exists)
            {
                if (_adb.Device.IO.FileInfo(remotePath).Exists)
                {
                    return ShellCmd($"hexdump {IO.UPath.AdjustFile(remotePath, IO.QuoteMode.Double)}", cancellationToken, -1);
                }
            }
            return Enumerable.Empty<string>();
        }
        #endregion HexDump

        #region ShellCmd

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public IEnumerable<string> ShellCmd(string cmd, int timeout = 0)
        {
            return ShellCmd(cmd, null, CancellationToken.None, timeout);
        }

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public IEnumerable<string> ShellCmd(string cmd, CancellationToken cancellationToken, int timeout = 0)
        {
            return ShellCmd(cmd, null, cancellationToken, timeout);
        }

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="shellDataEventHandler">The shell data event handler.</param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public IEnumerable<string> ShellCmd(string cmd, ShellDataEventHandler shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
        {
            if (string.IsNullOrEmpty(cmd)) { throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string)); }
            cmd = $"{IO.UPath.Quote(BinaryPath, IO.QuoteMode.Double, false)} {cmd}";
            if (!_adb.UseSu)
            {
                return _adb.ShellCmd(cmd, shellDataEventHandler, cancellationToken, timeout);
            }
            else
            {
                return _adb.Device.Su.ShellCmd(cmd, shellDataEventHandler, cancellationToken, timeout);
            }
        }

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public Task<IEnumerable<string>> ShellCmdAsync(string cmd, int timeout = 0)
        {
            return ShellCmdAsync(cmd, null, CancellationToken.None, timeout);
        }

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public Task<IEnumerable<string>> ShellCmdAsync(string cmd, CancellationToken cancellationToken, int timeout = 0)
        {
            return ShellCmdAsync(cmd, null, cancellationToken, timeout);
        }

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="shellDataEventHandler">The shell data event handler.</param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public async Task<IEnumerable<string>> ShellCmdAsync(string cmd, ShellDataEventHandler shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
        {
            if (string.IsNullOrEmpty(cmd)) { throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string)); }
            cmd = $"{IO.UPath.Quote(BinaryPath, IO.QuoteMode.Double, false)} {cmd}";
            if (!_adb.UseSu)
            {
                return await _adb.ShellCmdAsync(cmd, shellDataEventHandler, cancellationToken, timeout).ConfigureAwait(false);
            }
            else
            {
                return await _adb.Device.Su.ShellCmdAsync(cmd, shellDataEventHandler, cancellationToken, timeout).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path and returning it's host response
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public int ShellCmdHRes(string cmd, int timeout = 0)
        {
            return ShellCmdHRes(cmd, null, CancellationToken.None, timeout);
        }

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path and returning it's host response
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public int ShellCmdHRes(string cmd, CancellationToken cancellationToken, int timeout = 0)
        {
            return ShellCmdHRes(cmd, null, cancellationToken, timeout);
        }

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path and returning it's host response
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="shellDataEventHandler">The shell data event handler.</param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public int ShellCmdHRes(string cmd, ShellDataEventHandler shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
        {
            if (string.IsNullOrEmpty(cmd)) { throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string)); }
            cmd = $"{IO.UPath.Quote(BinaryPath, IO.QuoteMode.Double, false)} {cmd}";
            if (!_adb.UseSu)
            {
                return _adb.ShellCmdHRes(cmd, shellDataEventHandler, cancellationToken, timeout);
            }
            else
            {
                return _adb.Device.Su.ShellCmdHRes(cmd, shellDataEventHandler, cancellationToken, timeout);
            }
        }

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path and returning it's host response
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public Task<int> ShellCmdHResAsync(string cmd, int timeout = 0)
        {
            return ShellCmdHResAsync(cmd, null, CancellationToken.None, timeout);
        }

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path and returning it's host response
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public Task<int> ShellCmdHResAsync(string cmd, CancellationToken cancellationToken, int timeout = 0)
        {
            return ShellCmdHResAsync(cmd, null, cancellationToken, timeout);
        }

        /// <summary>
        /// Executes the command by taking over the shell for the busybox binary path and returning it's host response
        /// </summary>
        /// <param name="cmd">The command</param>
        /// <param name="shellDataEventHandler">The shell data event handler.</param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <param name="timeout">The timeout in milliseconds. 0 = no timeout and -1 = no buffering</param>
        /// <returns></returns>
        public async Task<int> ShellCmdHResAsync(string cmd, ShellDataEventHandler shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
        {
            if (string.IsNullOrEmpty(cmd)) { throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string)); }
            cmd = $"{IO.UPath.Quote(BinaryPath, IO.QuoteMode.Double, false)} {cmd}";
            if (!_adb.UseSu)
            {
                return await _adb.ShellCmdHResAsync(cmd, shellDataEventHandler, cancellationToken, timeout).ConfigureAwait(false);
            }
            else
            {
                return await _adb.Device.Su.ShellCmdHResAsync(cmd, shellDataEventHandler, cancellationToken, timeout).ConfigureAwait(false);
            }
        }
        #endregion ShellCmd

        #region Tools

        /// <summary>
        /// Returns all available tools
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> Tools()
        {
            if (Exists)
            {
                IEnumerable<string> toolkit = ShellCmd("--list");
                foreach (string line in toolkit)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        yield return line;
                    }
                }
            }
        }
        #endregion Tools

        #endregion Methods
    }
}
