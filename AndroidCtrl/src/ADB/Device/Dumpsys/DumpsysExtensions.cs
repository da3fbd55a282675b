using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AndroidCtrl.ADB.Device.Dumpsys
{
    /// <summary>
    /// Extension class to add functionality to the Dumpsys class
    /// </summary>
    public static class DumpsysExtensions
    {
        /// <summary>
        /// Gets the package version code from the dumpsys package output
        /// </summary>
        /// <param name="dumpsys">Output of the dumpsys package command</param>
        /// <returns>System.Int32 value</returns>
        public static int GetInstalledPackageVersionCode(IEnumerable<string> dumpsys)
        {
            string s = string.Join('\n', dumpsys);
            if (!string.IsNullOrEmpty(s))
            {
                string match = Regex.Match(s, @"versionCode=(?<VERSION>[0-9]{1,})",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.ExplicitCapture)
                    .Groups["VERSION"].Value;
                return int.TryParse(match, out int code) ? code : -1;
            }
            return -1;
        }

        /// <summary>
        /// Gets the package version name from the dumpsys package output
        /// </summary>
        /// <param name="dumpsys">Output of the dumpsys package command</param>
        /// <returns>System.String value</returns>
        public static string GetInstalledPackageVersionName(IEnumerable<string> dumpsys)
        {
            string s = string.Join('\n', dumpsys);
            return !string.IsNullOrEmpty(s) ? Regex.Match(s, @"versionName=(?<NAME>\S{1,})",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.ExplicitCapture)
                .Groups["NAME"].Value : string.Empty;
        }
    }
}
