/*
 * Program-wide helpers: the folder the program runs from, text lookup in the merged language
 * dictionaries (the program's own adboverlay_ keys and the libraries' keys) and the log file.
 * Lookups run on the UI thread, since workers ask for texts too. WriteLog may run on any thread,
 * also from the unhandled-exception handler, so it never throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;

namespace ADBOverlay.Internal {
    /// <summary>
    /// Shared helpers of the program.
    /// </summary>
    public static class Helper {
        private static readonly object _logSync = new();

        /// <summary>
        /// The folder of the running program; platform-tools and downloaded updates live here.
        /// </summary>
        public static string BasePath { get; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Looks up "adboverlay_" + key, lower-cased, e.g. GetString("error") reads
        /// "adboverlay_error". A missing or empty resource returns the prefixed key.
        /// </summary>
        public static string GetString(string key)
        {
            return GetStringEx("adboverlay", key);
        }

        /// <summary>
        /// Looks up library + "_" + key, lower-cased, e.g. ("androidctrlui", "general_copy").
        /// Stored "\n" sequences become line breaks; a missing or empty resource returns the key
        /// with its prefix.
        /// </summary>
        public static string GetStringEx(string library, string key)
        {
            string x = $"{library}_{key}".ToLowerInvariant();
            if (Application.Current is { } app && app.Dispatcher.Invoke(() => app.TryFindResource(x))?.ToString() is string r && !string.IsNullOrEmpty(r)) {
                return r.Replace("\\n", "\n", StringComparison.Ordinal);
            }
            return x;
        }

        /// <summary>
        /// Appends one entry (time, category, message) to the log file in the settings folder.
        /// </summary>
        public static void WriteLog(string message, string category)
        {
            try {
                lock (_logSync) {
                    _ = Directory.CreateDirectory(Settings.Folder);
                    File.AppendAllText(Path.Combine(Settings.Folder, "ADBOverlay.log"),
                        $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} [{category}] {message}{Environment.NewLine}");
                }
            }
            catch (IOException) {
            }
            catch (UnauthorizedAccessException) {
            }
        }
    }
}
