using System.Text.RegularExpressions;

namespace AndroidCtrl.Tools
{
    /// <summary>
    ///     Provides conversion methods for HEX values.
    /// </summary>
    public static class Hex
    {
        /// <summary>
        ///     Tries to convert the provided <paramref name="bytes" /> to an equivalent upper case HEX-encoded
        ///     string representation.
        /// </summary>
        /// <param name="bytes">Some potential HEX data.</param>
        /// <returns>An upper case HEX-encoded string representation of the <paramref name="bytes" />.</returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="bytes" /> were null.</exception>
        public static string FromBytes(byte[] bytes)
        {
            if (bytes is null)
                throw Internal.ExFactory.ArgumentNull(nameof(bytes), typeof(byte[]));

            int k;
            char[] output = new char[bytes.Length * 2];

            for (int i = 0; i < bytes.Length; ++i)
            {
                k = bytes[i] >> 4; // 1111 0000
                output[i * 2] = (char)(k + 55 + (((k - 10) >> 31) & -7));
                k = bytes[i] & 0x0F; // 0000 1111
                output[i * 2 + 1] = (char)(k + 55 + (((k - 10) >> 31) & -7));
            }

            return new string(output);
        }

        /// <summary>
        ///     Tries to convert the provided <paramref name="str" /> to an equivalent upper case HEX-encoded
        ///     string representation using the default UTF-8 encoding.
        /// </summary>
        /// <param name="str">Some potential HEX data.</param>
        /// <returns>An upper case HEX-encoded string representation of the <paramref name="str" />.</returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="str" /> was null or empty.</exception>
        public static string FromString(string str)
        {
            return FromString(str, Internal.Helper.UTF8);
        }

        /// <summary>
        ///     Tries to convert the provided <paramref name="str" /> to an equivalent upper case HEX-encoded
        ///     string representation using the uniquely provided <paramref name="enc" />.
        /// </summary>
        /// <param name="str">Some potential HEX data.</param>
        /// <param name="enc">The text encoding to use for this operation.</param>
        /// <returns>An upper case HEX-encoded string representation of the <paramref name="str" />.</returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="str" /> or <paramref name="enc" /> was null or empty.</exception>
        public static string FromString(string str, System.Text.Encoding enc)
        {
            if (string.IsNullOrEmpty(str))
                throw Internal.ExFactory.ArgumentNull(nameof(str), typeof(string));
            if (enc is null)
                throw Internal.ExFactory.ArgumentNull(nameof(enc), typeof(System.Text.Encoding));

            return FromBytes(enc.GetBytes(str));
        }

        /// <summary>
        ///     Tries to convert the provided HEX encoded <paramref name="str" /> to an equivalent byte array.
        /// </summary>
        /// <param name="str">Some HEX encoded string.</param>
        /// <returns>A byte array represented by the HEX encoded string.</returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="str" /> was null or empty.</exception>
        /// <exception cref="FormatException">The provided <paramref name="str" /> is invalid HEX data.</exception>
        public static byte[] ToBytes(this string str)
        {
            if (string.IsNullOrEmpty(str))
                throw Internal.ExFactory.ArgumentNull(nameof(str), typeof(string));
            if (str.Length % 2 != 0 || !Regex.IsMatch(str, "^[0-9a-f]{2,}$", RegexOptions.IgnoreCase))
                throw Internal.ExFactory.Format($"The provided {typeof(string)} has no valid HEX-format.");

            int k;
            byte[] output = new byte[str.Length / 2];

            for (int i = 0; i < output.Length; ++i)
            {
                k = str[i * 2 + 1] - 65;
                output[i] = (byte)((k + 10 + ((k >> 31) & 7)) & 0x0F);
                k = str[i * 2] - 65;
                output[i] |= (byte)((k + 10 + ((k >> 31) & 7)) << 4);
            }

            return output;
        }

        /// <summary>
        ///     Tries to convert the provided HEX encoded <paramref name="str" /> to an equivalent UTF-8 encoded string.
        /// </summary>
        /// <param name="str">Some HEX encoded string.</param>
        /// <returns>An UTF-8 encoded string represented by the HEX encoded string.</returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="str" /> was null or empty.</exception>
        /// <exception cref="FormatException">The provided <paramref name="str" /> is invalid HEX data.</exception>
        public static string ToString(string str)
        {
            return ToString(str, Internal.Helper.UTF8);
        }

        /// <summary>
        ///     Tries to convert the provided HEX encoded <paramref name="str" /> to an equivalent string and uses the specified
        ///     <paramref name="enc" />.
        /// </summary>
        /// <param name="str">Some HEX encoded string.</param>
        /// <param name="enc">The text encoding to use for this operation.</param>
        /// <returns>An encoded string represented by the HEX encoded string.</returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="str" /> and/or <paramref name="enc" /> are null or empty.</exception>
        /// <exception cref="FormatException">The provided <paramref name="str" /> is invalid HEX data.</exception>
        public static string ToString(string str, System.Text.Encoding enc)
        {
            if (string.IsNullOrEmpty(str))
                throw Internal.ExFactory.ArgumentNull(nameof(str), typeof(string));
            if (enc is null)
                throw Internal.ExFactory.ArgumentNull(nameof(enc), typeof(System.Text.Encoding));

            return enc.GetString(ToBytes(str));
        }
    }
}
