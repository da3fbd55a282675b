#nullable enable

namespace AndroidCtrl.ADB
{
    using System;
    using System.Net;
    using System.Text.RegularExpressions;
    using AndroidCtrl.Internal;
    using AndroidCtrl.Tools;

    /// <summary>
    /// Provides <see cref="IADBClient"/> extensions and additional functionalities.
    /// </summary>
    public static class IADBClientExtensions
    {
        /// <summary>
        /// Finds the <see cref="IDeviceInfo"/> bound to an <see cref="IADBClient"/> by using
        /// <see cref="IADBClient.ID"/> with <see cref="ADBridge.FindDevice(string)"/>.
        /// </summary>
        /// <param name="adbClient">The client to use.</param>
        /// <returns>The corresponding device information.</returns>
        public static IDeviceInfo? ToIDeviceInfo(this IADBClient adbClient)
        {
            if (adbClient is null)
            {
                throw new ArgumentNullException(nameof(adbClient));
            }

            return ADBridge.FindDevice(adbClient.ID);
        }

        private static bool GetIsUsb(string adbSerial)
        {
            return Regex.Match(adbSerial, @"^[-0-9a-zA-Z]+$").Success;
        }

        private static bool GetIsWifi(string adbSerial)
        {
            return IPEndPoint.TryParse(adbSerial, out _);
        }

        /// <summary>
        /// Gets the <see cref="Transport"/> by a given <paramref name="adbSerial"/>.
        /// </summary>
        /// <param name="adbSerial">The serial to check</param>
        /// <returns>Determined <see cref="Transport"/></returns>
        /// <exception cref="InvalidOperationException"><paramref name="adbSerial"/> did not perform to <see cref="Transport"/> states</exception>
        /// <exception cref="ArgumentNullException"><paramref name="adbSerial"/> is <see langword="null"/></exception>
        public static Transport GetTransport(string adbSerial)
        {
            if (adbSerial == null)
            {
                throw ExFactory.ArgumentNull(nameof(adbSerial), typeof(string));
            }

            if (GetIsUsb(adbSerial))
            {
                return Transport.USB;
            }

            if (GetIsWifi(adbSerial))
            {
                return Transport.Local;
            }

            throw ExFactory.InvalidOperation($"{nameof(adbSerial)} \"{adbSerial}\" did not match either {Transport.Local.GetDescription()} or {Transport.USB.GetDescription()}");
        }
    }
}
