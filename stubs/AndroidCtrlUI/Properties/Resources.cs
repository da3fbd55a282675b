/*
 * Stands in for the outside AndroidCtrlUI library. Looks up the library's own texts: every key is
 * stored as "androidctrlui_<key>" in the dictionaries that Tools.Language merges; a missing key comes
 * back as the full key, and "\n" in a text becomes a line break.
 */
using System;
using System.Windows;

namespace AndroidCtrlUI.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// Gets the text of <paramref name="key"/> from the merged language dictionaries.
        /// </summary>
        internal static string GetString(string key)
        {
            string res = $"androidctrlui_{key}".ToLowerInvariant();

            if (Application.Current?.TryFindResource(res) is string text && !string.IsNullOrEmpty(text))
                return text.Replace("\\n", "\n", StringComparison.Ordinal);
            return res;
        }

        /// <summary>
        /// Gets the text of <paramref name="key"/> as a format pattern filled with <paramref name="args"/>.
        /// </summary>
        internal static string GetString(string key, params object[] args) => string.Format(GetString(key), args);
    }
}
