/*
 * Lists the hash algorithms a caller can choose by name, from MD5 through SHA512.
 */
namespace AndroidCtrl;

public enum HashMode {
    /// <summary>An MD5 cryptographic object.</summary>
    MD5,

    /// <summary>An SHA1 cryptographic object.</summary>
    SHA1,

    /// <summary>An SHA256 cryptographic object.</summary>
    SHA256,

    /// <summary>An SHA384 cryptographic object.</summary>
    SHA384,

    /// <summary>An SHA512 cryptographic object.</summary>
    SHA512,
}
