/*
 * Stand-in for the outside FtpCtrl library: access to the files of one FTP client.
 */
namespace FtpCtrl.IO
{
    /// <summary>
    /// Remote file access of an <see cref="IFtpClient"/>.
    /// </summary>
    public interface IFtpIO
    {
        /// <summary>
        /// The remote file at an absolute path.
        /// </summary>
        FFileInfo FileInfo(string absolutePath);

        /// <summary>
        /// The remote directory at an absolute path.
        /// </summary>
        FDirectoryInfo DirectoryInfo(string absolutePath);
    }

    internal sealed class FtpIO : IFtpIO
    {
        private readonly FtpClient _client;

        internal FtpIO(FtpClient client)
        {
            _client = client;
        }

        public FFileInfo FileInfo(string absolutePath) => new FFileInfo(_client, absolutePath, null);

        public FDirectoryInfo DirectoryInfo(string absolutePath) => new FDirectoryInfo(_client, absolutePath, null);
    }
}
