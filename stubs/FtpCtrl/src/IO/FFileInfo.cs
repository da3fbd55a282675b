/*
 * Stand-in for the outside FtpCtrl library: a remote file. Downloads, uploads and copies run
 * through FluentFTP with progress; a copy between two paths or servers goes through a local
 * temporary file (download, then upload).
 */
using System;
using System.IO;
using System.IO.Pipelines;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;

namespace FtpCtrl.IO
{
    /// <summary>
    /// A remote file.
    /// </summary>
    public sealed class FFileInfo : FFileSystemInfo
    {
        internal FFileInfo(FtpClient client, string path, FtpListItem item) : base(client, Normalize(path, false), item)
        {
        }

        /// <summary>
        /// Size in bytes, 0 when unknown.
        /// </summary>
        public long Length => Item?.Size ?? 0;

        /// <summary>
        /// Returns a reader over the file; it reads the data as the download brings it in, so its reads wait on the server.
        /// </summary>
        /// <remarks>A read throws <see cref="IOException"/> (<see cref="FileNotFoundException"/>) when the file could not be read.</remarks>
        public StreamReader OpenText()
        {
            var pipe = new Pipe();
            _ = Task.Run(async () =>
            {
                Exception error = null;
                try
                {
                    if (!await Client.RunAsync((f, ct) => f.DownloadStream(pipe.Writer.AsStream(true), RemotePath, token: ct), CancellationToken.None).ConfigureAwait(false))
                    {
                        error = new FileNotFoundException("The remote file could not be read.", FullName);
                    }
                }
                catch (Exception e)
                {
                    error = new FileNotFoundException("The remote file could not be read.", FullName, e);
                }
                await pipe.Writer.CompleteAsync(error).ConfigureAwait(false);
            });
            return new StreamReader(pipe.Reader.AsStream());
        }

        /// <summary>
        /// Downloads the file.
        /// </summary>
        /// <returns>True on success; false on failure or cancel, when a partial file is removed.</returns>
        public async Task<bool> PullToAsync(FileInfo destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            var msg = new TransferMessage(FullName, destination.FullName, Length);
            bool ok = await TransferAsync(msg, transferEventHandler, ct => Download(destination.FullName, msg, ct), cancellationToken).ConfigureAwait(false);
            destination.Refresh();
            if (!ok && destination.Exists)
            {
                destination.Delete();
            }
            return ok;
        }

        /// <summary>
        /// Uploads a local file to this path, replacing it.
        /// </summary>
        public Task<bool> PushFromAsync(FileInfo source, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            var msg = new TransferMessage(source.FullName, FullName, source.Length);
            return TransferAsync(msg, transferEventHandler, ct => Upload(source.FullName, msg, ct), cancellationToken);
        }

        /// <summary>
        /// Copies the file to another path, on this or another server.
        /// </summary>
        public Task<bool> CopyToAsync(FFileInfo destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            var msg = new TransferMessage(FullName, destination.FullName, Length) { StepShare = 50 };
            return TransferAsync(msg, transferEventHandler, async ct =>
            {
                string temp = Path.GetTempFileName();
                try
                {
                    if (!await Download(temp, msg, ct).ConfigureAwait(false))
                    {
                        return false;
                    }
                    msg.StepOffset = 50;
                    return await destination.Upload(temp, msg, ct).ConfigureAwait(false);
                }
                finally
                {
                    File.Delete(temp);
                }
            }, cancellationToken);
        }

        /// <inheritdoc/>
        public override void Delete()
        {
            Client.Run(async (f, ct) =>
            {
                await f.DeleteFile(RemotePath, ct).ConfigureAwait(false);
                return true;
            });
            Refresh();
        }

        private protected override bool IsMatch(FtpListItem item) => item.Type != FtpObjectType.Directory;

        private async Task<bool> Download(string localPath, TransferMessage msg, CancellationToken cancellationToken)
        {
            return await Client.RunAsync((f, ct) => f.DownloadFile(localPath, RemotePath, FtpLocalExists.Overwrite, FtpVerify.None, msg, ct), cancellationToken).ConfigureAwait(false) == FtpStatus.Success;
        }

        private async Task<bool> Upload(string localPath, TransferMessage msg, CancellationToken cancellationToken)
        {
            return await Client.RunAsync((f, ct) => f.UploadFile(localPath, RemotePath, FtpRemoteExists.Overwrite, true, FtpVerify.None, msg, ct), cancellationToken).ConfigureAwait(false) == FtpStatus.Success;
        }
    }
}
