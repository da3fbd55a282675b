/*
 * Runs an interactive sqlite3 process inside a device shell. Open starts the shell, launches the
 * binary on a database file and keeps it running, and later commands are written to its standard
 * input. Output and error lines from the shell go into one shared list, and Worker treats a
 * command as finished once that list stops growing between waits. Execute and ExecuteQuery return
 * the collected lines, and the CreateKeyArrayFrom methods turn header-plus-rows output into
 * dictionaries keyed by column name, using the separator and header settings held in Options. Only
 * one command runs at a time; IsDone is false while Worker waits.
 */
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.ADB.Device.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AndroidCtrl.ADB.Device.SQLite
{
    public sealed class SQLite3 : IDisposable
    {
        /// <summary>
        /// Shared buffer filled by the shell event handlers and cleared when each command starts;
        /// Execute and ExecuteQuery hand out this same list, so its contents last only until the
        /// next command.
        /// </summary>
        private readonly List<string> _response = new();

        private string? _binary;
        private string? _remoteDB;
        private IShell? _sh;
        private string? _lastError;
        private Options? _options;

        /// <summary>
        /// _done is true whenever no command is waiting in Worker; the BinaryPath and CmdTimeout
        /// setters check it.
        /// </summary>
        private bool
            _done = true,
            _su = false,
            _open = false;

        /// <summary>
        /// Milliseconds that Worker and Open wait per poll; each command takes at least one such
        /// wait unless the shell exits.
        /// </summary>
        private int _timeout = 500;

        private readonly IADBClient _adb;
        private readonly object syncOptions = new();

        public SQLite3(IADBClient adb) { _adb = adb; }

        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }

        public string BinaryPath {
            // Defaults to plain sqlite3, which Open uses as given; any other path goes through
            // UPath.AdjustFile first.
            get { return _binary ?? ( _binary = "sqlite3" ); }
            set { if ( IsDone ) _binary = value; }
        }
        public int CmdTimeout {
            get { return _timeout; }
            set { if (IsDone) _timeout = value; }
        }
        public bool Exists {
            // True when BinaryPath -version exits with code 0 as a separate shell command, whether
            // or not a session is open.
            get { return ( _adb.ShellCmdHRes(BinaryPath + " -version", timeout: 0) == 0 ); }
        }
        public bool IsDone {
            get { return _done; }
            private set { _done = value; }
        }
        public bool IsOpen {
            get { return _open; }
            private set { _open = value; }
        }
        public string? LastError {
            get { return _lastError; }
            private set { _lastError = value; }
        }
        public bool UseSu {
            get { return _su; }
            // Honored only while closed, because Start picks the kind of shell when Open runs.
            set { if ( !IsOpen ) _su = value; }
        }
        public string Version {
            get {
                // Runs sqlite3 from the search path rather than BinaryPath and matches the last
                // line as version, date, time and checksum fields; only the leading dotted number
                // is returned, and an empty or unmatched response gives an empty string.
                var response = _adb.ShellCmd("sqlite3 -version");
                if ( response.Any() ) {
                    var m = Regex.Match(response.Reverse().First(), @"^(?<VERSION>[0-9\.]{1,})\s{1,}(?<DATE>[0-9\-]{1,})\s{1,}(?<TIME>[0-9\:\.]{1,})\s{1,}(?<CHECKSUM>.*?)$", RegexOptions.IgnoreCase);
                    if ( m.Success ) {
                        var ver = m.Groups["VERSION"].Value;
                        if ( !string.IsNullOrEmpty(ver) )
                            return ver;
                    }
                }
                return string.Empty;
            }
        }

        public void Cancel()
        {
            // Drops the shell without sending .quit and then reopens the stored database, so a
            // stuck command is abandoned for a fresh process; Open is tried even when nothing was
            // open.
            if ( _open ) {
                _sh?.Dispose();
                _sh = null;
                _response.Clear();
                _open = false;
                _done = true;
            }
            Open(_remoteDB);
        }

        public void Close()
        {
            if ( _open ) {
                // Asks sqlite3 to quit and allows the shell 250 ms to exit before it is disposed
                // below.
                if ( _sh?.HasExited == false )
                    if ( Worker( ".quit" ) )
                        _sh.WaitForExit(250);
                _response?.Clear();
                _open = false;
                _done = true;
            }

            // Runs even when not open, so a shell left behind by a failed Open is also released.
            if ( _sh is not null ) {
                _sh.Dispose();
                _sh = null;
            }
        }

        public Dictionary<string, string>? CreateKeyArrayFromLine(string[] keyArr, string? rawline, bool unQuote)
        {
            // Splits on the current Options.Separator and keeps empty fields, so column positions
            // stay aligned.
            if ( keyArr is not null && rawline is not null )
                return CreateKeyArrayFromLine(keyArr, rawline.Split(new string[] { Options.Separator }, StringSplitOptions.None), unQuote);
            return null;
        }

        public Dictionary<string, string>? CreateKeyArrayFromLine(string[] keyArr, string[]? rawLineArr, bool unQuote)
        {
            // Returns null when the field count differs from the key count;
            // CreateKeyArrayFromQuery relies on that null to spot a row split across lines.
            // Duplicate keys make Dictionary.Add throw.
            if ( keyArr is not null && rawLineArr is not null && keyArr.Length == rawLineArr.Length ) {
                var j = 0;
                var kv = new Dictionary<string, string>();
                foreach ( var value in rawLineArr ) {
                    // With unQuote, a value such as 'it''s' as written by SQLite quote() comes
                    // back as it's; values not wrapped in single quotes pass through unchanged.
                    kv.Add( keyArr[j], ( unQuote && value.StartsWith("'", StringComparison.Ordinal) && value.EndsWith("'", StringComparison.Ordinal) ? value.Substring(1, value.Length - 1 - 1).Replace("''", "'", StringComparison.Ordinal) : value ) );
                    j++;
                }
                return kv;
            }
            return null;
        }

        public List<Dictionary<string, string>>? CreateKeyArrayFromQuery(params string[] query)
        {
            return CreateKeyArrayFromQuery(false, query);
        }

        public List<Dictionary<string, string>>? CreateKeyArrayFromQuery(bool unQuote, params string[] query)
        {
            // The first output line has to be the column header, so Header is switched on for the
            // query and switched back off afterwards only if it was off before.
            var b = Options.Header;
            if ( !Options.Header )
                Options.Header = true;

            // ToList copies the shared buffer, because restoring Header afterwards runs another
            // command, which clears it.
            var kvs = CreateKeyArrayFromQuery(unQuote, ExecuteQuery(query).ToList());

            if ( !b )
                Options.Header = false;
            return kvs;
        }

        public List<Dictionary<string, string>>? CreateKeyArrayFromQuery(List<string>? rawData)
        {
            return CreateKeyArrayFromQuery(false, rawData);
        }

        public List<Dictionary<string, string>>? CreateKeyArrayFromQuery(bool unQuote, List<string>? rawData)
        {
            if ( rawData is not null && rawData.Count > 0 ) {
                var kvs = new List<Dictionary<string, string>>();

                // The first line supplies the keys and is removed from the caller's list, so this
                // call changes rawData.
                var keyArr = rawData[0].Split(new string[] { Options.Separator }, StringSplitOptions.None);
                rawData.RemoveAt(0);
                for ( var j = 0; j < keyArr.Length; j++ ) {
                    do {
                        // Strips quote(...) and replace(...) wrappers from header names until none
                        // remain: quote(replace(name, X'0D', '<_R_>')) first becomes replace(name,
                        // X'0D', '<_R_>') and then name.
                        keyArr[j] = Regex.Replace(keyArr[j], @"(replace\((?<VALUE>.*),.*?,.*?\)|quote\((?<VALUE>.*?)\))", "${VALUE}", RegexOptions.IgnoreCase);
                    } while ( Regex.IsMatch(keyArr[j], @"(replace\((?<VALUE>.*),.*?,.*?\)|quote\((?<VALUE>.*?)\))", RegexOptions.IgnoreCase) );
                }

                if ( keyArr.Length > 0 ) {
                    string? s = null;
                    // A line that does not split into keyArr.Length fields starts a pending value
                    // s, and following lines are joined to it with newlines until the combined
                    // text splits correctly; a line that parses on its own throws away any pending
                    // text.
                    foreach ( var value in rawData ) {
                        if ( CreateKeyArrayFromLine(keyArr, value, unQuote) is Dictionary<string, string> kv ) {
                            kvs.Add(kv);
                            s = null;
                        }
                        else if ( !string.IsNullOrEmpty(s) ) {
                            s += "\n" + value;
                            if ( CreateKeyArrayFromLine(keyArr, s, unQuote) is Dictionary<string, string> ky ) {
                                kvs.Add(ky);
                                s = null;
                            }
                        }
                        else
                            s = value;
                    }
                    return kvs;
                }
            }
            return null;
        }

        public IEnumerable<string> Execute(string cmd)
        {
            if ( _open )
                if ( Worker(cmd) )
                    return _response;
            return Enumerable.Empty<string>();
        }

        public IEnumerable<string> ExecuteQuery(params string[] query)
        {
            if ( _open && query is not null ) {
                var q = string.Join(' ', query);
                // Query parts are joined with spaces and a semicolon is added when missing, so
                // ("SELECT *", "FROM t") becomes SELECT * FROM t;.
                if ( Worker(q.EndsWith(";", StringComparison.Ordinal) ? q : q + ";") && _response.Count > 0 ) {
                    // Only the listed error forms on the last line count as failure; that line is
                    // stored in LastError and an empty sequence is returned. Otherwise the first
                    // collected line is dropped before the rest is returned.
                    if ( !Regex.IsMatch(_response[_response.Count - 1], @"^Error:\s{0,}(no\s{1,}such\s{1,}(column|table):|near\s{1,}"".*?"":|unable\s{1,}to\s{1,}open\s{1,}database)(\s{1,}syntax\s{1,}error)?", RegexOptions.IgnoreCase) ) {
                        _response.RemoveAt(0);
                        return _response;
                    }
                    else
                        _lastError= _response[_response.Count - 1];
                }
            }
            return Enumerable.Empty<string>();
        }

        public bool Open(string? database)
        {
            // A null or empty path fails at once and leaves the session marked closed.
            if ( !string.IsNullOrEmpty( database ) ) {
                _remoteDB = database;
                // Start succeeds only when no shell exists yet, so Open on a started session
                // returns false until Close or Cancel has run.
                if ( Start() ) {
                    // Waits once for the new shell before launching sqlite3 in it.
                    _sh?.WaitForExit(CmdTimeout);
                    // At least one output line is required; a launch that prints nothing counts as
                    // failure.
                    if ( Worker( ( BinaryPath == "sqlite3" ? BinaryPath : UPath.AdjustFile(BinaryPath, 1) ) + " " + UPath.AdjustFile(database, 1) ) && _response.Count > 0 ) {
                        if ( !Regex.IsMatch(_response[_response.Count - 1], @"^Error:\s{0,}(no\s{1,}such\s{1,}(column|table):|near\s{1,}"".*?"":|unable\s{1,}to\s{1,}open\s{1,}database)(\s{1,}syntax\s{1,}error)?", RegexOptions.IgnoreCase) ) {
                            IsOpen = true;
                            return true;
                        }
                        else
                            LastError = _response[_response.Count - 1];
                    }
                }
            }
            IsOpen = false;
            return false;
        }

        public Options Options {
            get {
                lock ( syncOptions ) {
                    // Created once under a lock, so concurrent first reads share the same Options.
                    return ( _options ?? ( _options = new Options(this) ) );
                }
            }
        }

        #region Misc
        private bool Start()
        {
            if ( _sh is null ) {
                // UseSu takes the shell from Su.GetShell, which can return null; in that case
                // nothing is started.
                if ( ( _sh = ( _su ? _adb.Device.Su.GetShell() : _adb.GetShell() ) ) is not null ) {
                    _response.Clear();

                    // Error and output lines share one buffer, so error text reaches the last-line
                    // checks in ExecuteQuery and Open.
                    _sh.ErrorEventHandler += ( s, e ) => { if ( !string.IsNullOrEmpty(e.Data) ) lock ( _response ) _response.Add(e.Data); };
                    _sh.OutputEventHandler += ( s, e ) => { if ( !string.IsNullOrEmpty(e.Data) ) lock ( _response ) _response.Add(e.Data); };

                    return _sh.Start();
                }
            }
            return false;
        }

        private bool Worker(string cmd)
        {
            // Refuses while another command runs, when no shell exists, or when the command is
            // empty; it then returns false with IsDone set back to true.
            if ( IsDone && _sh is not null && !string.IsNullOrEmpty(cmd) ) {
                var idx = -1;
                IsDone = false;
                lock ( _response ) _response.Clear();
                _sh.WriteLine(cmd);
                // Each pass records the line count and waits up to CmdTimeout, and a pass that
                // finds the same count as the previous one ends the loop; counts 0, 4, 4 end after
                // two waits. The result is true even when no output came.
                while ( !IsDone ) {
                    if ( idx == _response.Count )
                        IsDone = true;
                    else {
                        idx = _response.Count;
                        _sh.WaitForExit(CmdTimeout);
                    }
                }
                return true;
            }
            IsDone = true;
            return false;
        }
        #endregion
    }
}
