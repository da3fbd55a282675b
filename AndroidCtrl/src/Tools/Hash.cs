using System.Security.Cryptography;

namespace AndroidCtrl.Tools
{
    /// <summary>
    ///     Provides conversion methods for hash values.
    /// </summary>
    public static class Hash
    {
        /// <summary>
        ///     Tries to convert the provided <paramref name="bytes" /> to an equivalent upper case HEX-encoded
        ///     string representation.
        /// </summary>
        /// <param name="bytes">Some potential hash data.</param>
        /// <param name="hash">The preferred hashing algorithm, default is <see cref="HashMode.MD5" />.</param>
        /// <returns>An upper case HEX-encoded string representation of the <paramref name="bytes" />.</returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="bytes" /> were null.</exception>
        public static string FromBytes(byte[] bytes, HashMode hash = HashMode.MD5)
        {
            if (bytes is null)
                throw Internal.ExFactory.ArgumentNull(nameof(bytes), typeof(byte[]));

            switch (hash)
            {
                case HashMode.SHA1:
                    using (SHA1 hasher = SHA1.Create())
                        return Hex.FromBytes(hasher.ComputeHash(bytes));
                case HashMode.SHA256:
                    using (SHA256 hasher = SHA256.Create())
                        return Hex.FromBytes(hasher.ComputeHash(bytes));
                case HashMode.SHA384:
                    using (SHA384 hasher = SHA384.Create())
                        return Hex.FromBytes(hasher.ComputeHash(bytes));
                case HashMode.SHA512:
                    using (SHA512 hasher = SHA512.Create())
                        return Hex.FromBytes(hasher.ComputeHash(bytes));
                default:
                    using (MD5 hasher = MD5.Create())
                        return Hex.FromBytes(hasher.ComputeHash(bytes));
            }
        }

        /// <summary>
        ///     Calculates the HEX-encoded hash of a local file located at the provided <paramref name="path" />.
        /// </summary>
        /// <param name="path">The absolute path to a local file.</param>
        /// <param name="hash">The preferred hashing algorithm, default is <see cref="HashMode.MD5" />.</param>
        /// <returns>An upper case HEX-encoded string representation of the <paramref name="path" />'s hash.</returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="path" /> was null or empty.</exception>
        /// <exception cref="IOException">Unable access the file at the provided <paramref name="path" />.</exception>
        /// <exception cref="FileNotFoundException">Unable to locate a file at the provided <paramref name="path" />.</exception>
        public static string FromFile(string path, HashMode hash = HashMode.MD5)
        {
            if (string.IsNullOrEmpty(path))
                throw Internal.ExFactory.ArgumentNullOrEmpty(nameof(path), typeof(string));
            if (!File.Exists(path))
                throw Internal.ExFactory.FileNotFound(path);

            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                switch (hash)
                {
                    case HashMode.SHA1:
                        using (SHA1 hasher = SHA1.Create())
                            return Hex.FromBytes(hasher.ComputeHash(file));
                    case HashMode.SHA256:
                        using (SHA256 hasher = SHA256.Create())
                            return Hex.FromBytes(hasher.ComputeHash(file));
                    case HashMode.SHA384:
                        using (SHA384 hasher = SHA384.Create())
                            return Hex.FromBytes(hasher.ComputeHash(file));
                    case HashMode.SHA512:
                        using (SHA512 hasher = SHA512.Create())
                            return Hex.FromBytes(hasher.ComputeHash(file));
                    default:
                        using (MD5 hasher = MD5.Create())
                            return Hex.FromBytes(hasher.ComputeHash(file));
                }
            }
        }

        /// <summary>
        ///     Tries to convert the provided <paramref name="str" /> to an equivalent upper case HEX-encoded
        ///     string representation.
        /// </summary>
        /// <param name="str">Some potential hash data.</param>
        /// <param name="hash">The preferred hashing algorithm, default is <see cref="HashMode.MD5" />.</param>
        /// <returns>An upper case HEX-encoded string representation of the <paramref name="str" />.</returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="str" /> was null.</exception>
        public static string FromString(string str, HashMode hash = HashMode.MD5)
        {
            if (str is null)
                throw Internal.ExFactory.ArgumentNull(nameof(str), typeof(string));

            return FromBytes(Internal.Helper.UTF8.GetBytes(str), hash);
        }

        /// <summary>
        ///     Tries to convert the provided <paramref name="str" /> to an equivalent upper case HEX-encoded
        ///     string representation using the uniquely provided <paramref name="enc" />.
        /// </summary>
        /// <param name="str">Some potential hash data.</param>
        /// <param name="enc">The text encoding of the provided <paramref name="str" />.</param>
        /// <param name="hash">The preferred hashing algorithm, default is <see cref="HashMode.MD5" />.</param>
        /// <returns>An upper case HEX-encoded string representation of the <paramref name="str" />.</returns>
        /// <exception cref="ArgumentNullException">The provided <paramref name="str" /> and/or <paramref name="enc" /> were null.</exception>
        public static string FromString(string str, System.Text.Encoding enc, HashMode hash = HashMode.MD5)
        {
            if (str is null)
                throw Internal.ExFactory.ArgumentNull(nameof(str), typeof(string));
            if (enc is null)
                throw Internal.ExFactory.ArgumentNull(nameof(enc), typeof(System.Text.Encoding));

            return FromBytes(enc.GetBytes(str), hash);
        }
    }
}
