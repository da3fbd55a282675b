/*
 * Stand-in for the outside FtpCtrl library: file hashes, computed by AndroidCtrl.Tools.Hash.
 */
namespace FtpCtrl.Tools
{
    /// <summary>
    /// File hashes.
    /// </summary>
    public static class Hash
    {
        /// <summary>
        /// Upper-case hex digest of a local file.
        /// </summary>
        public static string FromFile(string path, HashMode mode)
        {
            return AndroidCtrl.Tools.Hash.FromFile(path, mode switch
            {
                HashMode.Sha1 => AndroidCtrl.HashMode.SHA1,
                HashMode.Sha256 => AndroidCtrl.HashMode.SHA256,
                _ => AndroidCtrl.HashMode.MD5
            });
        }
    }
}
