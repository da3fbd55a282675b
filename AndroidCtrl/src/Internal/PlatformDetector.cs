/*
 * Detects the operating system once, in the static constructor, and exposes it with a few derived
 * flags.
 */
using System;
using System.Runtime.InteropServices;

namespace AndroidCtrl.Internal
{
    public static class PlatformDetector
    {
        public static RuntimeOS CurrentOS { get; }

        /// <summary>
        /// Checks run in the order Windows, macOS, Linux, and the first match decides. For macOS
        /// and Linux, Environment.OSVersion.Platform backs up the runtime check, and anything
        /// unmatched becomes Unknown.
        /// </summary>
        static PlatformDetector()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                CurrentOS = RuntimeOS.Windows;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ||
                     Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                CurrentOS = RuntimeOS.MacOSX;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ||
                     Environment.OSVersion.Platform == PlatformID.Unix ||
                     (int)Environment.OSVersion.Platform == 128)
            {
                CurrentOS = RuntimeOS.Linux;
            }
            else
            {
                CurrentOS = RuntimeOS.Unknown;
            }
        }

        public static bool IsWin32 => CurrentOS == RuntimeOS.Windows;

        /// <summary>
        /// True for Linux and macOS. Unknown counts as neither Unix nor Windows.
        /// </summary>
        public static bool IsUnix => CurrentOS is RuntimeOS.Linux or RuntimeOS.MacOSX;

        private static bool? _isMono;

        /// <summary>
        /// Computed on first read by probing for the Mono.Runtime type, then cached in _isMono.
        /// There is no lock, so concurrent first reads may each probe, with the same result.
        /// </summary>
        public static bool IsMono
        {
            get
            {
                if (_isMono.HasValue) return _isMono.Value;
                bool isMono = Type.GetType("Mono.Runtime") != null;
                _isMono = isMono;
                return isMono;
            }
        }
    }
}
