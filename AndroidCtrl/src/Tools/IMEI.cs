using System.Text.RegularExpressions;

namespace AndroidCtrl.Tools
{
    /// <summary>
    ///     Provides methods to validate and/or calculate IMEI checksums.
    /// </summary>
    public static class IMEI
    {
        /// <summary>
        ///     Builds a new IMEI from the individual parts, using the <b><i>deprecated</i></b>
        ///     <see href="https://en.wikipedia.org/wiki/Reporting_Body_Identifier#Deprecated_format">format V1</see>.
        /// </summary>
        /// <param name="tac">Type Allocation Code.</param>
        /// <param name="fac">Final Assembly Code.</param>
        /// <param name="sn">Serial Number.</param>
        /// <param name="svn">Allocation Code or Software Version Number.</param>
        /// <returns>The built IMEI if all provided parameters match the corresponding format.</returns>
        /// <exception cref="ArgumentNullException">Any provided parameter was null or empty.</exception>
        /// <exception cref="FormatException">Any provided parameter was not matching the corresponding format.</exception>
        public static string BuildFromPartsV1(string tac, string fac, string sn,
            string? svn = null)
        {
            if (!string.IsNullOrEmpty(tac))
            {
                if (tac.Length != 6 || !Regex.IsMatch(tac, "^[0-9]{1,}$"))
                    throw Internal.ExFactory.Format(
                        "The type allocation code must be 6 digits (0-9) long.");
            }
            else
                throw Internal.ExFactory.ArgumentNullOrEmpty(nameof(tac),
                    typeof(string));

            if (!string.IsNullOrEmpty(fac))
            {
                if (fac.Length != 2 || !Regex.IsMatch(fac, "^[0-9]{1,}$"))
                    throw Internal.ExFactory.Format(
                        "The final assembly code must be 2 digits (0-9) long.");
            }
            else
                throw Internal.ExFactory.ArgumentNullOrEmpty(nameof(fac),
                    typeof(string));

            if (!string.IsNullOrEmpty(sn))
            {
                if (sn.Length != 6 || !Regex.IsMatch(sn, "^[0-9]{1,}$"))
                    throw Internal.ExFactory.Format(
                        "The serial number must be 6 digits (0-9) long.");
            }
            else
                throw Internal.ExFactory.ArgumentNullOrEmpty(nameof(sn),
                    typeof(string));

            if (svn is not null)
            {
                if (svn.Length != 2 || !Regex.IsMatch(svn, "^[0-9]{1,}$"))
                    throw Internal.ExFactory.Format(
                        "The software version number must be 2 digits (0-9) long.");
            }

            string imei = tac + fac + sn;

            return $"{imei}{svn ?? string.Empty}{CalculateChecksum(GetIntArray(imei))}";
        }

        /// <summary>
        ///     Builds a new IMEI from the individual parts, using the
        ///     <see href="https://en.wikipedia.org/wiki/Reporting_Body_Identifier#New_format">format V2.</see>
        /// </summary>
        /// <param name="rbi">Manufacturer, Reporting Body Identifier.</param>
        /// <param name="tac">Device, Type Allocation Code.</param>
        /// <param name="sn">Serial Number.</param>
        /// <param name="svn">Software Version Number.</param>
        /// <returns>The built IMEI if all provided parameters match the corresponding format.</returns>
        /// <exception cref="ArgumentNullException">Any provided parameter was null or empty.</exception>
        /// <exception cref="FormatException">Any provided parameter was not matching the corresponding format.</exception>
        public static string BuildFromPartsV2(string rbi, string tac, string sn,
            string? svn = null)
        {
            if (!string.IsNullOrEmpty(rbi))
            {
                if (rbi.Length != 2 || !Regex.IsMatch(rbi, "^[0-9]{1,}$"))
                    throw Internal.ExFactory.Format(
                        "The reporting body identifier must be 2 digits (0-9) long.");
            }
            else
                throw Internal.ExFactory.ArgumentNullOrEmpty(nameof(rbi),
                    typeof(string));

            if (!string.IsNullOrEmpty(tac))
            {
                if (tac.Length != 6 || !Regex.IsMatch(tac, "^[0-9]{1,}$"))
                    throw Internal.ExFactory.Format(
                        "The type allocation code must be 6 digits (0-9) long.");
            }
            else
                throw Internal.ExFactory.ArgumentNullOrEmpty(nameof(tac),
                    typeof(string));

            if (!string.IsNullOrEmpty(sn))
            {
                if (sn.Length != 6 || !Regex.IsMatch(sn, "^[0-9]{1,}$"))
                    throw Internal.ExFactory.Format(
                        "The serial number must be 6 digits (0-9) long.");
            }
            else
                throw Internal.ExFactory.ArgumentNullOrEmpty(nameof(sn),
                    typeof(string));

            if (svn is not null)
            {
                if (svn.Length != 2 || !Regex.IsMatch(svn, "^[0-9]{1,}$"))
                    throw Internal.ExFactory.Format(
                        "The software version number must be 2 digits (0-9) long.");
            }

            string imei = rbi + tac + sn;

            return $"{imei}{svn ?? string.Empty}{CalculateChecksum(GetIntArray(imei))}";
        }

        /// <summary>
        ///     Generates the appropriate checksum for the provided <paramref name="imei" />.
        /// </summary>
        /// <param name="imei">An IMEI missing its checksum.</param>
        /// <returns>The checksum of the provided <paramref name="imei" />.</returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="imei" /> was null or empty.</exception>
        /// <exception cref="FormatException">The provided <paramref name="imei" /> is invalid.</exception>
        public static int CalculateChecksum(string imei)
        {
            if (string.IsNullOrEmpty(imei))
                throw Internal.ExFactory.ArgumentNullOrEmpty(nameof(imei),
                    typeof(string));

            if (imei.Length < 14 || !Regex.IsMatch(imei, "^[0-9]{1,}$"))
                throw Internal.ExFactory.Format(
                    "The provided IMEI is shorter than 14 digits (0-9) or contains invalid chars.");

            return CalculateChecksum(GetIntArray(imei));
        }

        /// <summary>
        ///     Verifies whether the checksum of the provided <paramref name="imei" /> matches the according value.
        /// </summary>
        /// <param name="imei">An IMEI to validate.</param>
        /// <returns>
        ///     <see langword="true" /> if the provided <paramref name="imei" /> is valid,
        ///     otherwise <see langword="false" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="imei" /> was null or empty.</exception>
        /// <exception cref="FormatException">The provided <paramref name="imei" /> is invalid.</exception>
        public static bool Verify(string imei)
        {
            if (string.IsNullOrEmpty(imei))
                throw Internal.ExFactory.ArgumentNullOrEmpty(nameof(imei),
                    typeof(string));

            if (imei.Length != 15 && imei.Length != 17)
                throw Internal.ExFactory.Format("The provided IMEI must be 15 or 17 digits long.");

            if (!Regex.IsMatch(imei, "^[0-9]{1,}$"))
                throw Internal.ExFactory.Format(
                    "The provided IMEI has no valid format, only 0-9 are allowed.");

            return CalculateChecksum(GetIntArray(imei)
            ) == char.GetNumericValue(imei[^1]);
        }

        /// <summary>
        ///     Calculates the appropriate checksum for the provided <paramref name="imei" />.
        /// </summary>
        /// <param name="imei">The IMEI for which to calculate the checksum.</param>
        /// <returns>The corresponding checksum for the provided <paramref name="imei" />.</returns>
        private static int CalculateChecksum(int[] imei)
        {
            if (imei.Length >= 14)
            {
                int temp, m0 = 1, sum = 0;

                for (int cIndex = 0; cIndex < 14; ++cIndex)
                {
                    temp = imei[cIndex] * m0;
                    sum += temp % 10 + temp / 10;
                    m0 = m0 > 1 ? 1 : 2;
                }

                return (10 - (sum % 10)) % 10;
            }

            return -1;
        }

        /// <summary>
        ///     Converts a <see cref="string" /> to an <see cref="int" />-array.
        /// </summary>
        /// <param name="str">Text potentially containing only numbers.</param>
        /// <returns>A unique <see cref="int" />-array if the provided <paramref name="str" /> only contained numbers.</returns>
        private static int[] GetIntArray(string str)
        {
            int[] intArray = new int[str.Length];

            for (int index = 0; index < str.Length; ++index)
            {
                if (!int.TryParse(str.AsSpan(index, 1), out intArray[index]))
                    return Array.Empty<int>();
            }

            return intArray;
        }
    }
}
