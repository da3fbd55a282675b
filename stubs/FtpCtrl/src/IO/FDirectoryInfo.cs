/*
 * Stand-in for the outside FtpCtrl library: a remote directory. Its FullName ends with '/'; the
 * root "/" always exists.
 */
using System.Linq;
using FluentFTP;

namespace FtpCtrl.IO
{
    /// <summary>
    /// A remote directory.
    /// </summary>
    public sealed class FDirectoryInfo : FFileSystemInfo
    {
        internal FDirectoryInfo(FtpClient client, string path, FtpListItem item) : base(client, Normalize(path, true), item)
        {
        }

        /// <inheritdoc/>
        public override bool Exists => FullName == "/" || base.Exists;

        /// <summary>
        /// Lists the directories and files inside, hidden ones included.
        /// </summary>
        public FFileSystemInfo[] GetFileSystemInfos()
        {
            return Client.Run(async (f, ct) => (await f.GetListing(RemotePath, FtpListOption.AllFiles, ct).ConfigureAwait(false))
                .Where(i => i.Name != "." && i.Name != "..")
                .Select(i => FromListItem(Client, i))
                .ToArray());
        }

        /// <summary>
        /// Creates the directory and any missing parent.
        /// </summary>
        public void Create()
        {
            Client.Run((f, ct) => f.CreateDirectory(RemotePath, true, ct));
            Refresh();
        }

        /// <summary>
        /// Deletes the directory with all it holds.
        /// </summary>
        public override void Delete()
        {
            Client.Run(async (f, ct) =>
            {
                await f.DeleteDirectory(RemotePath, ct).ConfigureAwait(false);
                return true;
            });
            Refresh();
        }

        private protected override bool IsMatch(FtpListItem item) => item.Type == FtpObjectType.Directory;
    }
}
