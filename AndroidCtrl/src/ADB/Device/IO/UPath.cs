using System;
using System.Text;
using System.Text.RegularExpressions;
using AndroidCtrl.Tools;

namespace AndroidCtrl.ADB.Device.IO
{
    /// <summary>
    /// Performs operations on "/"-separated paths of the device (the counterpart of <see cref="System.IO.Path"/>)
    /// and quotes them for the device's shell.
    /// </summary>
    public static class UPath
    {
        #region Nested types

        /// <summary>
        /// Who adjusts or quotes a path.
        /// </summary>
        public enum Caller
        {
            /// <summary>A path kept as a value (e.g. a full name); it is not quoted.</summary>
            None,

            /// <summary>A file path given to a shell command; it is always quoted.</summary>
            File
        }

        #endregion Nested types

        #region Fields

        private static readonly Regex _plain = new(@"^[A-Za-z0-9_@%+=:,./-]+$", RegexOptions.Compiled);
        private static readonly Regex _separators = new("/{2,}", RegexOptions.Compiled);

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the directory separator of the device.
        /// </summary>
        public static string DirectorySeparator => "/";

        /// <summary>
        /// Gets the maximum path length of the sync service.
        /// </summary>
        public static int MaxLength => 1024;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Normalizes a directory path: separators collapsed, ending with <see cref="DirectorySeparator"/>.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="mode">How the result is quoted; unquoted by default.</param>
        public static string AdjustDirectory(string path, QuoteMode? mode = null)
        {
            string dir = AdjustFile(path);
            if (!dir.EndsWith(DirectorySeparator, StringComparison.Ordinal)) dir += DirectorySeparator;
            return Quote(dir, mode ?? QuoteMode.None);
        }

        /// <summary>
        /// Normalizes a file path: separators collapsed, no trailing <see cref="DirectorySeparator"/> (except the root).
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="mode">How the result is quoted; unquoted by default.</param>
        public static string AdjustFile(string path, QuoteMode? mode = null)
        {
            if (string.IsNullOrEmpty(path)) return Quote(path ?? string.Empty, mode ?? QuoteMode.None);
            string file = _separators.Replace(path.Trim(), DirectorySeparator);
            if (file.Length > 1) file = file.TrimEnd('/');
            return Quote(file.Length == 0 ? DirectorySeparator : file, mode ?? QuoteMode.None);
        }

        /// <inheritdoc cref="AdjustFile(string, QuoteMode?)"/>
        /// <param name="path">The path.</param>
        /// <param name="mode"><c>1</c> for <c>'</c>; <c>2</c> for <c>"</c> (see <see cref="ToolBox.Quote(string, int, bool)"/>).</param>
        public static string AdjustFile(string path, int mode) => ToolBox.Quote(AdjustFile(path), mode) ?? string.Empty;

        /// <inheritdoc cref="AdjustFile(string, QuoteMode?)"/>
        /// <param name="path">The path.</param>
        /// <param name="caller"><see cref="Caller.File"/> quotes the result, <see cref="Caller.None"/> does not.</param>
        public static string AdjustFile(string path, Caller caller) =>
            AdjustFile(path, caller == Caller.File ? QuoteMode.QuoteAlways : QuoteMode.None);

        /// <summary>
        /// Joins two paths with one <see cref="DirectorySeparator"/>; a leading separator of <paramref name="path2"/>
        /// (as left by the listing parser) does not make it absolute.
        /// </summary>
        public static string Combine(string? path1, string path2)
        {
            if (string.IsNullOrEmpty(path1)) return path2;
            if (string.IsNullOrEmpty(path2)) return path1;
            return path1.TrimEnd('/') + DirectorySeparator + path2.TrimStart('/');
        }

        /// <summary>
        /// Returns the parent directory of a path (the root for the root and its children, empty for a bare name).
        /// </summary>
        public static string GetDirectory(string path)
        {
            string file = AdjustFile(path);
            int i = file.LastIndexOf('/');
            return i < 0 ? string.Empty : i == 0 ? DirectorySeparator : file[..i];
        }

        /// <summary>
        /// Returns the last part of a path (empty for the root).
        /// </summary>
        public static string GetName(string path)
        {
            string file = AdjustFile(path);
            return file == DirectorySeparator ? string.Empty : file[(file.LastIndexOf('/') + 1)..];
        }

        /// <summary>
        /// Returns the temporary directory of the device.
        /// </summary>
        public static string GetTempPath() => "/data/local/tmp";

        /// <summary>
        /// Turns a device file name into a valid local file name (characters not allowed on Windows or Unix become <c>_</c>).
        /// </summary>
        public static string NormalizePath(string deviceName)
        {
            var sb = new StringBuilder(deviceName.Length);
            foreach (char c in deviceName) sb.Append(c < 32 || "<>:\"/\\|?*".Contains(c, StringComparison.Ordinal) ? '_' : c);
            string name = sb.ToString().TrimEnd(' ', '.');
            return name.Length == 0 || name == "." || name == ".." ? "_" : name;
        }

        /// <summary>
        /// Wraps a path in double quotes for the device's shell; <c>\ " $ `</c> are escaped.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="mode">How the path is quoted.</param>
        /// <param name="space"><see langword="true"/>: with <see cref="QuoteMode.Double"/> a path of plain characters (no space, no shell character) stays unquoted; <see langword="false"/>: it is quoted all the same.</param>
        public static string Quote(string path, QuoteMode mode = QuoteMode.Double, bool space = true)
        {
            path ??= string.Empty;
            if (mode == QuoteMode.None || (mode == QuoteMode.Double && space && _plain.IsMatch(path))) return path;
            return "\"" + path.Replace("\\", "\\\\", StringComparison.Ordinal).Replace("\"", "\\\"", StringComparison.Ordinal)
                              .Replace("$", "\\$", StringComparison.Ordinal).Replace("`", "\\`", StringComparison.Ordinal) + "\"";
        }

        /// <inheritdoc cref="ToolBox.Quote(string, int, bool)"/>
        /// <param name="path">The path.</param>
        /// <param name="mode"><c>1</c> for <c>'</c>; <c>2</c> for <c>"</c>.</param>
        /// <param name="esc">Whether the original quote is escaped.</param>
        public static string Quote(string path, int mode, bool esc = false) => ToolBox.Quote(path, mode, !esc) ?? string.Empty;

        /// <summary>
        /// Quotes a path as its <paramref name="caller"/> needs: <see cref="Caller.File"/> adjusts the file path and always quotes it.
        /// </summary>
        public static string Quote(string path, Caller caller) =>
            caller == Caller.File ? AdjustFile(path, QuoteMode.QuoteAlways) : Quote(path);

        /// <summary>
        /// Returns the seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToUnixTime(DateTime date) => new DateTimeOffset(date.ToUniversalTime()).ToUnixTimeSeconds();

        #endregion Methods
    }
}
