/*
 * Shared helpers for locating Android platform tools, splitting and normalising tool output,
 * parsing version strings and resolving a host to an IP address. FindPlatformTool tries several
 * places in a fixed order and returns the first file that exists. The other members are
 * independent utilities with no shared state beyond the read-only properties.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using AndroidCtrl.Tools;

namespace AndroidCtrl.Internal
{
    internal static class Helper
    {
        /// <summary>
        /// The application's base directory, read once when the type initialises. It is the last
        /// fallback for tool lookup.
        /// </summary>
        public static string BasePath { get; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// "\r\n" is listed before "\n" so that string.Split treats a CRLF pair as one separator
        /// and leaves no stray "\r".
        /// </summary>
        public static string[] SPLIT_CRLF { get; } = new[] { "\r\n", "\n" };

        /// <summary>
        /// UTF-8 with no byte order mark.
        /// </summary>
        public static Encoding UTF8 { get; } = new UTF8Encoding(false);

        /// <summary>
        /// Search order: platform-tools under ANDROID_HOME, then under ANDROID_SDK_ROOT, then
        /// ToolBox.GetProcessPath, then each PATH directory, then the current directory. The first
        /// hit wins.
        /// </summary>
        public static string FindPlatformTool(string filename)
        {
            var validEnv = new[]
            {
                Environment.GetEnvironmentVariable("ANDROID_HOME"),
                Environment.GetEnvironmentVariable("ANDROID_SDK_ROOT"),
            };

            foreach (var item in validEnv)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    var path = Path.Combine(item, "platform-tools", filename);
                    if (File.Exists(path)) return path;
                }
            }

            var process = ToolBox.GetProcessPath(filename);
            if (!string.IsNullOrEmpty(process)) return process;

            var pathSeparator = Environment.GetEnvironmentVariable("PATH")?.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);

            if (pathSeparator != null)
            {
                foreach (var item in pathSeparator)
                {
                    var path = Path.Combine(item, filename);
                    if (File.Exists(path)) return path;
                }
            }

            var currentDir = Directory.GetCurrentDirectory();
            var currentFile = Path.Combine(currentDir, filename);
            if (File.Exists(currentFile)) return currentFile;

            // This fallback is returned even if no file exists there, so callers may get a path
            // that does not exist rather than null.
            return Path.Combine(BasePath, "platform-tools", filename);
        }

        /// <summary>
        /// Removes \r from \r\n double new lines before splitting.
        /// </summary>
        public static string? FixLine(this string? line)
        {
            // "\r\r\n" must be replaced first. The "\r\n" replacement alone would turn "a\r\r\nb"
            // into "a\r\nb" and leave a carriage return behind.
            return line?.Replace("\r\r\n", "\n", StringComparison.Ordinal).Replace("\r\n", "\n", StringComparison.Ordinal);
        }

        public static Version ParseVersion(string version)
        {
            var versions = new int[4];
            var split = version.Split('.', StringSplitOptions.None);

            for (int i = 0; i < split.Length; i++)
            {
                if (i >= versions.Length) break;
                if (!int.TryParse(split[i], out versions[i]))
                {
                    versions[i] = 0;
                }
            }

            return new Version(versions[0], versions[1], versions[2], versions[3]);
        }

        /// <summary>
        /// Resolves the target address to its IP address.
        /// </summary>
        /// <param name="address">A hostname, IP address, or localhost.</param>
        /// <returns>An InverNetwork or InterNetworkV6 address.</returns>
        public static IPAddress TryGetIPAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(address), typeof(string));
            }

            // Check if address is already an IP Address.
            if (IPAddress.TryParse(address, out var ip))
            {
                // A parsed address of any other family falls through to the DNS lookup.
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ||
                    ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    return ip;
                }
            }

            try
            {
                // Is hostname or 'localhost'
                var addr_entry = Dns.GetHostEntry(address).AddressList;
                // Prefer InterNetworkV4
                foreach (var item in addr_entry)
                {
                    if (item.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        return item;
                }
                foreach (var item in addr_entry)
                {
                    if (item.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                        return item;
                }
            }
            catch
            {
                // Responsibility is passed to the caller.
                throw;
            }

            // Reached, returning null, when the lookup yields no IPv4 or IPv6 address.
            return null;
        }
    }
}
