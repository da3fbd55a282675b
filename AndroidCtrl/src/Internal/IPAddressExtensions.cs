/*
 * Classifies addresses by exact comparison with the framework's special IPv4 and IPv6 values. The
 * static Equals is used, so a null address never throws.
 */
using System.Net;

namespace AndroidCtrl.Internal
{
    internal static class IPAddressExtensions
    {
        public static bool IsLoopback(this IPAddress ip)
        {
            return Equals(ip, IPAddress.Loopback) || Equals(ip, IPAddress.IPv6Loopback);
        }

        /// <summary>
        /// False for null, for the unspecified and "none" addresses, and for both loopbacks.
        /// </summary>
        public static bool IsValid(this IPAddress ip)
        {
            return ip != null
                && !Equals(ip, IPAddress.None)
                && !Equals(ip, IPAddress.Any)
                && !Equals(ip, IPAddress.Loopback)
                && !Equals(ip, IPAddress.IPv6None)
                && !Equals(ip, IPAddress.IPv6Any)
                && !Equals(ip, IPAddress.IPv6Loopback);
        }
    }
}
