/*
 * Keeps the output settings of an open sqlite3 session held by SQLite3 and applies each change by
 * sending the matching dot command through SQLite3.Execute. Every setter does nothing while the
 * session is closed. Otherwise it takes one shared lock, so changes from different threads go out
 * one at a time, and then stores the new value in a private field. Getters only read those fields
 * and never ask the shell, so they show the last value set through this class rather than what
 * sqlite3 itself reports. SQLite3 reads Separator to split result rows and switches Header on
 * while building key arrays, so changes here alter how its query results are parsed.
 */
using System.Linq;

namespace AndroidCtrl.ADB.Device.SQLite
{
    public sealed class Options
    {
        /// <summary>
        /// The session that receives every dot command; its IsOpen state gates all setters.
        /// </summary>
        private readonly SQLite3 _sqlite3;

        /// <summary>
        /// Cached switch states, all false until set through this class; nothing reads them back
        /// from sqlite3.
        /// </summary>
        private bool
            _bail = false,
            _echo = false,
            _explain = false,
            _header = false,
            _stats = false,
            _timer = false;

        /// <summary>
        /// Cached text settings; _separator has to match what sqlite3 really uses, because SQLite3
        /// splits every result line on Options.Separator.
        /// </summary>
        private string
            _mode = "list",
            _nullvalue = "NULL",
            _output = "stdout",
            _separator = "|";

        /// <summary>
        /// Mode accepts only these names; any other value is ignored without an error.
        /// </summary>
        private readonly string[] MODES = new string[] { "csv", "column", "html", "insert", "line", "list", "tabs", "tcl" };
        /// <summary>
        /// Serializes the setters of this instance so two dot commands are never sent from here at
        /// the same time.
        /// </summary>
        private readonly object syncOption = new();

        /// <summary>
        /// Built lazily by SQLite3.Options, one instance per session.
        /// </summary>
        internal Options( SQLite3 sqlite3 ) { _sqlite3 = sqlite3; }

        public bool Bail {
            get { return _bail; }
            set {
                lock ( syncOption ) {
                    // While the session is closed the assignment is dropped silently and the old
                    // value stays.
                    if ( _sqlite3.IsOpen ) {
                        // true sends ON and false sends OFF; the field is written only after
                        // Execute has returned.
                        if ( value ) {
                            if ( _sqlite3.Execute(".bail ON") is not null )
                                _bail = value;
                        }
                        else {
                            if ( _sqlite3.Execute(".bail OFF") is not null )
                                _bail = value;
                        }
                    }
                }
            }
        }

        public bool Echo {
            get { return _echo; }
            set {
                lock ( syncOption ) {
                    if ( _sqlite3.IsOpen ) {
                        if ( value ) {
                            if ( _sqlite3.Execute(".echo ON") is not null )
                                _echo = value;
                        }
                        else {
                            if ( _sqlite3.Execute(".echo OFF") is not null )
                                _echo = value;
                        }
                    }
                }
            }
        }

        public bool Explain {
            get { return _explain; }
            set {
                lock (syncOption) {
                    if ( _sqlite3.IsOpen ) {
                        if ( value ) {
                            if ( _sqlite3.Execute(".explain ON") is not null )
                                _explain = value;
                        }
                        else {
                            if ( _sqlite3.Execute(".explain OFF") is not null )
                                _explain = value;
                        }
                    }
                }
            }
        }

        public bool Header {
            get { return _header; }
            set {
                lock ( syncOption ) {
                    if ( _sqlite3.IsOpen ) {
                        if ( value ) {
                            if ( _sqlite3.Execute(".header ON") is not null )
                                _header = value;
                        }
                        else {
                            if ( _sqlite3.Execute(".header OFF") is not null )
                                _header = value;
                        }
                    }
                }
            }
        }

        public string Mode {
            get { return _mode; }
            set {
                lock ( syncOption ) {
                    // A name outside MODES, for example "json", fails this test, so no command is
                    // sent and Mode keeps its old value.
                    if (  _sqlite3.IsOpen && MODES.Contains( value ) )
                        if ( _sqlite3.Execute(".mode " + value) is not null )
                            _mode = value;
                }
            }
        }

        public string NullValue {
            get { return _nullvalue; }
            set {
                lock ( syncOption ) {
                    // The text is appended after a single space with no quoting added.
                    if ( _sqlite3.IsOpen )
                        if ( _sqlite3.Execute(".nullvalue " + value) is not null )
                            _nullvalue = value;
                }
            }
        }

        public string Output {
            get { return _output; }
            set {
                lock ( syncOption ) {
                    if ( _sqlite3.IsOpen )
                        if ( _sqlite3.Execute(".output " + value) is not null )
                            _output = value;
                }
            }
        }

        public string Separator {
            get { return _separator; }
            set {
                lock ( syncOption ) {
                    // Setting the separator here keeps sqlite3 and SQLite3's row splitting in
                    // step; a separator changed by a raw Execute call would leave this field
                    // stale.
                    if ( _sqlite3.IsOpen )
                        if ( _sqlite3.Execute(".separator " + value) is not null )
                            _separator = value;
                }
            }
        }

        public bool Stats {
            get { return _stats; }
            set {
                lock ( syncOption ) {
                    if ( _sqlite3.IsOpen ) {
                        if ( value ) {
                            if ( _sqlite3.Execute(".stats ON") is not null )
                                _stats = value;
                        }
                        else {
                            if ( _sqlite3.Execute(".stats OFF") is not null )
                                _stats = value;
                        }
                    }
                }
            }
        }

        public bool Timer {
            get { return _timer; }
            set {
                lock ( syncOption ) {
                    if ( _sqlite3.IsOpen ) {
                        if ( value ) {
                            if ( _sqlite3.Execute(".timer ON") is not null )
                                _timer = value;
                        }
                        else {
                            if ( _sqlite3.Execute(".timer OFF") is not null )
                                _timer = value;
                        }
                    }
                }
            }
        }
    }
}
