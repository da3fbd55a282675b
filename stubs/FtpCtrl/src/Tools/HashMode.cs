/*
 * Stand-in for the outside FtpCtrl library: the hash algorithms of Hash.FromFile.
 */
namespace FtpCtrl.Tools
{
    /// <summary>
    /// Hash algorithm.
    /// </summary>
    public enum HashMode
    {
        Md5,
        Sha1,
        Sha256
    }
}
