/*
 * Runs device shell commands as root by rewriting or wrapping them for su, and falls back to plain
 * commands when the device is not in the normal Device state. Exists probes su once with an id
 * command and caches the result. CheckCmd and the command-stack methods consult that result and
 * the client's LastState to decide whether to wrap. SingleArgument selects the su -c form that
 * quotes the whole command, and changing it clears the cached probe results. Each ShellCmd and
 * ShellCmdHRes overload checks its argument, rewrites it with CheckCmd and forwards everything
 * else to the client unchanged.
 */
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Device
{
    public sealed class Su : INotify
    {
        private readonly IADBClient _adb;

        // Cache
        private string? _cUID;
        /// <summary>
        /// _cUID holds the last line of the root probe and _cVersion the last line of su -v; null
        /// means not probed yet.
        /// </summary>
        private string? _cVersion;

        /// <summary>
        /// False selects su -c cmd; true selects su -c with the command quoted as one argument.
        /// </summary>
        private bool _singleArgument;

        internal Su( IADBClient adb )
        {
            _adb = adb;

            // A client cache reset clears both values, so the next Exists or Version call probes
            // the device again.
            _adb.CacheReset += ( s, e ) => { _cUID = null; _cVersion = null; };
        }

        public bool Exists
        {
            get
            {
                if ( this._cUID is null ) {
                    // Probes with a 5000 ms timeout and keeps only the trimmed last line, or null
                    // when nothing came back, so an empty response is probed again on the next
                    // call.
                    var response = _adb.ShellCmd(SingleArgument ? "su -c \"id -u\"" : "su -c id -u", 5000 );
                    this._cUID = ( response.Any() ? response.Reverse().First().Trim() : null );
                }
                // Root counts as found when the line starts with 0, or starts with uid=0 and later
                // contains gid=0; "0" and "uid=0(root) gid=0(root)" pass, "2000" does not.
                return ( this._cUID is not null && Regex.IsMatch( this._cUID, @"^\s{0,}(uid=0.*gid=0|0).*", RegexOptions.IgnoreCase ) );
            }
        }

        public string Version {
            get {
                // Asked only once su is confirmed; the cached answer is reused until a reset, and
                // a missing answer gives an empty string.
                if ( Exists ) {
                    if ( this._cVersion is null ) {
                        var response = _adb.ShellCmd("su -v", 5000);
                        this._cVersion = ( response.Any() ? response.Reverse().First().Trim() : null );
                    }
                    return this._cVersion ?? string.Empty;
                }
                return string.Empty;
            }
        }

        // https://wiki.archlinux.org/title/Su

        /* For some root package manager, such as SuperSU, or Magisk, the correct syntax might be:
            su -c "id -u"
           Commands with more than one word need to be delimited with quotes such as:
            adb shell su -c 'iptables -F'
            adb shell su -c "echo 3 > /proc/sys/vm/drop_caches"
           Multiple commands can be concatenated with && or ; as with regular shell syntax.
        */
        public bool SingleArgument {
            get { return _singleArgument; }
            // Acts only on a real change: both caches are dropped because the probe command
            // depends on this flag, switching it off also sets UseSu false on the client, and
            // PropertyChanged is raised.
            set {
                if ( _singleArgument != value ) {
                    _cUID = null;
                    _cVersion = null;
                    if ( !(_singleArgument = value) ) {
                        _adb.UseSu = false;
                    }
                    OnPropertyChanged();
                }
            }
        }

        public IEnumerable<string> ShellCmd(string cmd, int timeout = 0)
        {
            // Every ShellCmd, ShellCmdAsync, ShellCmdHRes and ShellCmdHResAsync overload rejects a
            // null or empty command this way before CheckCmd runs, and passes any handler, token
            // and timeout through as given.
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return _adb.ShellCmd(CheckCmd(cmd), null, CancellationToken.None, timeout);
        }

        public IEnumerable<string> ShellCmd(string cmd, CancellationToken cancellationToken, int timeout = 0)
        {
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return _adb.ShellCmd(CheckCmd(cmd), null, cancellationToken, timeout);
        }

        public IEnumerable<string> ShellCmd(string cmd, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
        {
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return _adb.ShellCmd(CheckCmd(cmd), shellDataEventHandler, cancellationToken, timeout);
        }

        public async Task<IEnumerable<string>> ShellCmdAsync(string cmd, int timeout = 0)
        {
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return await _adb.ShellCmdAsync(CheckCmd(cmd), null, CancellationToken.None, timeout).ConfigureAwait(false);
        }

        public async Task<IEnumerable<string>> ShellCmdAsync(string cmd, CancellationToken cancellationToken, int timeout = 0)
        {
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return await _adb.ShellCmdAsync(CheckCmd(cmd), null, cancellationToken, timeout).ConfigureAwait(false);
        }

        public async Task<IEnumerable<string>> ShellCmdAsync(string cmd, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
        {
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return await _adb.ShellCmdAsync(CheckCmd(cmd), shellDataEventHandler, cancellationToken, timeout).ConfigureAwait(false);
        }

        public int ShellCmdHRes(string cmd, int timeout = 0)
        {
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return _adb.ShellCmdHRes(CheckCmd(cmd), null, CancellationToken.None, timeout);
        }

        public int ShellCmdHRes(string cmd, CancellationToken cancellationToken, int timeout = 0)
        {
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return _adb.ShellCmdHRes(CheckCmd(cmd), null, cancellationToken, timeout);
        }

        public int ShellCmdHRes(string cmd, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
        {
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return _adb.ShellCmdHRes(CheckCmd(cmd), shellDataEventHandler, cancellationToken, timeout);
        }

        public async Task<int> ShellCmdHResAsync(string cmd, int timeout = 0)
        {
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return await _adb.ShellCmdHResAsync(CheckCmd(cmd), null, CancellationToken.None, timeout).ConfigureAwait(false);
        }

        public async Task<int> ShellCmdHResAsync(string cmd, CancellationToken cancellationToken, int timeout = 0)
        {
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return await _adb.ShellCmdHResAsync(CheckCmd(cmd), null, cancellationToken, timeout).ConfigureAwait(false);
        }

        public async Task<int> ShellCmdHResAsync(string cmd, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
        {
            if ( string.IsNullOrEmpty( cmd ) )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return await _adb.ShellCmdHResAsync(CheckCmd(cmd), shellDataEventHandler, cancellationToken, timeout).ConfigureAwait(false);
        }

        public IEnumerable<string> ShellCmdStack(IEnumerable<string> cmdStack, int timeout = 0)
        {
            return ShellCmdStack(cmdStack, null, CancellationToken.None, timeout);
        }

        public IEnumerable<string> ShellCmdStack(IEnumerable<string> cmdStack, CancellationToken cancellationToken, int timeout = 0)
        {
            return ShellCmdStack(cmdStack, null, cancellationToken, timeout);
        }

        public IEnumerable<string> ShellCmdStack(IEnumerable<string> cmdStack, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
        {
            // An empty stack is rejected before any probing takes place.
            if ( cmdStack is null || !cmdStack.Any() )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmdStack), typeof(IEnumerable<string>));

            // Unknown counts as Device only once su is confirmed; any other state, such as
            // Recovery, sends the commands without su.
            var state = _adb.LastState;
            if ( state == DeviceState.Unknown && Exists )
                state = DeviceState.Device;

            if ( state == DeviceState.Device ) {
                // Wraps the commands in su ... exit so they all run inside one root shell within a
                // single stack call.
                var stack = new List<string>{ "su" };
                    stack.AddRange(cmdStack);
                    stack.Add("exit");

                stack = _adb.ShellCmdStack(stack, shellDataEventHandler, cancellationToken, timeout).ToList();
                if ( stack.Any() ) {
                    // Removes a first line ending in su and a last line ending in exit, so output
                    // like [..su, a, ..exit] comes back as [a].
                    if ( stack[0].EndsWith("su", StringComparison.Ordinal) )
                        stack.RemoveAt(0);
                    if ( stack.Count > 0 && stack[stack.Count - 1].EndsWith("exit", StringComparison.Ordinal) )
                        stack.RemoveAt(stack.Count - 1);
                    return stack;
                }
                // An empty result stays empty instead of falling back to a plain run.
                return Enumerable.Empty<string>();
            }
            return _adb.ShellCmdStack(cmdStack, shellDataEventHandler, cancellationToken, timeout);
        }

        public Task<IEnumerable<string>> ShellCmdStackAsync(IEnumerable<string> cmdStack, int timeout = 0)
        {
            return ShellCmdStackAsync(cmdStack, null, CancellationToken.None, timeout);
        }

        public Task<IEnumerable<string>> ShellCmdStackAsync(IEnumerable<string> cmdStack, CancellationToken cancellationToken, int timeout = 0)
        {
            return ShellCmdStackAsync(cmdStack, null, cancellationToken, timeout);
        }

        /// <summary>
        /// Same flow as the synchronous ShellCmdStack, with the client's stack call awaited.
        /// </summary>
        public async Task<IEnumerable<string>> ShellCmdStackAsync(IEnumerable<string> cmdStack, ShellDataEventHandler? shellDataEventHandler, CancellationToken cancellationToken, int timeout = 0)
        {
            if ( cmdStack is null || !cmdStack.Any() )
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmdStack), typeof(IEnumerable<string>));

            var state = _adb.LastState;
            if ( state == DeviceState.Unknown && Exists )
                state = DeviceState.Device;

            if ( state == DeviceState.Device ) {
                var stack = new List<string>{ "su" };
                    stack.AddRange(cmdStack);
                    stack.Add("exit");

                stack = ( await _adb.ShellCmdStackAsync(stack, shellDataEventHandler, cancellationToken, timeout).ConfigureAwait(false) ).ToList();
                if ( stack.Any() ) {
                    if ( stack[0].EndsWith("su", StringComparison.Ordinal) )
                        stack.RemoveAt(0);
                    if ( stack.Count > 0 && stack[stack.Count - 1].EndsWith("exit", StringComparison.Ordinal) )
                        stack.RemoveAt(stack.Count - 1);
                    return stack;
                }
                return Enumerable.Empty<string>();
            }
            return await _adb.ShellCmdStackAsync(cmdStack, shellDataEventHandler, cancellationToken, timeout).ConfigureAwait(false);
        }

        public IShell? GetShell()
        {
            // Device, or Unknown with su confirmed, gets a new Shell built with true as its second
            // argument; Recovery gets the client's normal shell; any other state returns null,
            // which makes SQLite3.Start fail.
            var state = _adb.LastState;
            if ( state == DeviceState.Unknown && Exists )
                state = DeviceState.Device;

            if ( state == DeviceState.Device )
                return new Shell.Shell(_adb, true);

            if ( state == DeviceState.Recovery )
                return _adb.GetShell();

            return null;
        }

        #region Misc
        private string CheckCmd(string cmd)
        {
            var state = _adb.LastState;
            // Unlike the stack methods, this treats Unknown as Device before probing, and the
            // command is wrapped only when the probe then confirms root.
            if ( state == DeviceState.Unknown )
                state = DeviceState.Device;

            if ( state == DeviceState.Device && Exists )
                return (!SingleArgument ? $"su -c {cmd}" : $"su -c {cmd.Quote(rmLB: false)}");
            // Recovery and other states, or a device without su, get the command unchanged.
            return cmd;
        }
        #endregion
    }
}
