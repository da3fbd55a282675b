/*
 * Runs dumpsys for a named service on the device and returns the output lines, through the plain
 * adb shell or, when UseSu is set, through the Su shell. Battery builds on RawDump: it turns the
 * battery service output into a lowercase key/value dictionary and hands it to the Battery
 * constructor, or returns null when the output lacks the expected data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Device.Dumpsys
{
    /// <summary>
    /// Dumpsys manager
    /// </summary>
    public sealed class Dumpsys
    {
        #region Fields

        private readonly IADBClient _adb;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Dumpsys"/> class.
        /// </summary>
        /// <param name="adb">The adb.</param>
        internal Dumpsys(IADBClient adb)
        {
            _adb = adb;
        }

        #endregion Constructor

        #region Commands-01 - Compact - List Console Output

        /// <summary>
        /// Retrieves the battery info in a structured class.
        /// </summary>
        /// <returns></returns>
        public IBattery Battery()
        {
            // The synchronous RawDump is used here, so this call blocks until the shell output is
            // available.
            IEnumerable<string> list = RawDump("battery");
            if (list.Any())
            {
                // Pre-seeding every key the Battery constructor reads keeps the lookups at the
                // final check from throwing KeyNotFoundException, even when the output omits those
                // lines.
                IDictionary<string, string> conv = new Dictionary<string, string>
                {
                    { "ac powered", string.Empty },
                    { "usb powered", string.Empty },
                    { "wireless powered", string.Empty },
                    { "status", string.Empty },
                    { "health", string.Empty },
                    { "present", string.Empty },
                    { "level", string.Empty },
                    { "scale", string.Empty },
                    { "voltage", string.Empty },
                    { "current now", string.Empty },
                    { "temperature", string.Empty },
                    { "technology", string.Empty },
                };
                // The first output line is skipped and never parsed.
                foreach (string line in list.Skip(1))
                {
                    // Splitting on every colon breaks values that contain colons, so the loop
                    // below rejoins all parts after the first.
                    string[] lSplit = line.Split(':');
                    if (lSplit.Length > 0)
                    {
                        string key = lSplit[0].Trim().ToLowerInvariant();
                        // A line without a colon only registers its key with an empty value and
                        // never overwrites a value already stored.
                        if (lSplit.Length == 1)
                        {
                            if (!conv.ContainsKey(key))
                            {
                                conv.Add(key, string.Empty);
                            }
                            continue;
                        }
                        if (lSplit.Length > 1)
                        {
                            string value = string.Empty;
                            // Example: "a: b:c" splits into ["a", " b", "c"], which builds ":
                            // b:c"; dropping the leading colon gives " b:c", trimmed to "b:c".
                            for (int i = 1; i < lSplit.Length; i++) { value += ":" + lSplit[i]; }
                            value = value[1..];
                            // When a key appears more than once, the last occurrence wins.
                            if (conv.ContainsKey(key)) { conv[key] = value.Trim(); } else { conv.Add(key, value.Trim()); }
                        }
                    }
                }
                // A Battery is returned only when both "ac powered" and "usb powered" received
                // non-empty values; otherwise the method falls through to null.
                if (!string.IsNullOrEmpty(conv["ac powered"]) && !string.IsNullOrEmpty(conv["usb powered"]))
                {
                    return new Battery(conv);
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the command <code>adb shell dumpsys [ServiceName]</code> and returns all of the values in a list
        /// </summary>
        /// <param name="dump">The service to search</param>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        /// <exception cref="ArgumentNullOrEmptyException">dump</exception>
        public IEnumerable<string> RawDump(string dump)
        {
            if (string.IsNullOrEmpty(dump)) { throw Internal.ExFactory.ArgumentNullOrEmpty(nameof(dump), typeof(string)); }
            // Without UseSu the command goes through the plain adb shell; with it, through the Su
            // shell.
            if (!_adb.UseSu)
            {
                return _adb.ShellCmd($"dumpsys {dump}");
            }
            else
            {
                return _adb.Device.Su.ShellCmd($"dumpsys {dump}");
            }
        }

        /// <summary>
        /// Runs the command <code>adb shell dumpsys [ServiceName]</code> and returns all of the values in a list
        /// </summary>
        /// <param name="dump">The service to search</param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        /// <exception cref="ArgumentNullOrEmptyException">dump</exception>
        public async Task<IEnumerable<string>> RawDumpAsync(string dump, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(dump)) { throw Internal.ExFactory.ArgumentNullOrEmpty(nameof(dump), typeof(string)); }
            if (!_adb.UseSu)
            {
                // Uses the same shell routing as RawDump, passing the cancellation token to the
                // async shell call.
                return await _adb.ShellCmdAsync($"dumpsys {dump}", cancellationToken).ConfigureAwait(false);
            }
            else
            {
                return await _adb.Device.Su.ShellCmdAsync($"dumpsys {dump}", cancellationToken).ConfigureAwait(false);
            }
        }
        #endregion Commands-01 - Compact - List Console Output
    }
}
