/*
 * Stand-in for the outside FtpCtrl library: the common part of a remote file or directory. Paths
 * are absolute; a directory's FullName ends with '/'. The entry's details come from a listing of its
 * parent directory, read on first use and again after Refresh.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;
using FluentFTP.Exceptions;

namespace FtpCtrl.IO
{
    /// <summary>
    /// A remote file or directory.
    /// </summary>
    public abstract class FFileSystemInfo
    {
        private FtpListItem _item;
        private bool _loaded;

        internal FFileSystemInfo(FtpClient client, string fullName, FtpListItem item)
        {
            Client = client;
            FullName = fullName;
            _item = item;
            _loaded = item != null;
        }

        internal FtpClient Client { get; }

        /// <summary>
        /// Id of the client the entry belongs to.
        /// </summary>
        public string ClientID => Client.ID;

        /// <summary>
        /// Absolute path; a directory's ends with '/'.
        /// </summary>
        public string FullName { get; private set; }

        /// <summary>
        /// Name without the path.
        /// </summary>
        public string Name => GetName(FullName);

        /// <summary>
        /// Whether the entry exists on the server.
        /// </summary>
        public virtual bool Exists => Item != null;

        /// <summary>
        /// Last write time, <see cref="DateTime.MinValue"/> when unknown.
        /// </summary>
        public DateTime LastWriteTime => Item?.Modified ?? DateTime.MinValue;

        /// <summary>
        /// Permissions in CHMOD form (e.g. 755), 0 when unknown.
        /// </summary>
        public int Permissions => Item?.Chmod ?? 0;

        /// <summary>
        /// Parent directory, null for the root.
        /// </summary>
        public FDirectoryInfo Parent => FullName == "/" ? null : new FDirectoryInfo(Client, GetParent(FullName), null);

        internal string RemotePath => FullName.Length > 1 ? FullName.TrimEnd('/') : FullName;

        private protected FtpListItem Item
        {
            get
            {
                if (!_loaded)
                {
                    _item = FullName == "/" ? null : Client.Run(async (f, ct) =>
                    {
                        string parent = GetParent(FullName);
                        FtpListItem item;
                        try
                        {
                            item = (await f.GetListing(parent, FtpListOption.AllFiles, ct).ConfigureAwait(false))
                                .FirstOrDefault(i => i.Name == Name && IsMatch(i));
                        }
                        catch (FtpCommandException)
                        {
                            // The server refuses to list a missing parent folder: the entry is missing too.
                            return null;
                        }
                        // Machine listings (MLSD) often lack the permissions; the server's LIST output has them.
                        if (item != null && item.Chmod == 0)
                        {
                            item.Chmod = (await f.GetListing(parent, FtpListOption.ForceList, ct).ConfigureAwait(false))
                                .FirstOrDefault(i => i.Name == Name)?.Chmod ?? 0;
                        }
                        return item;
                    });
                    _loaded = true;
                }
                return _item;
            }
        }

        /// <summary>
        /// Drops the read details; they are read again on next use.
        /// </summary>
        public void Refresh()
        {
            _item = null;
            _loaded = false;
        }

        /// <summary>
        /// Changes the permissions (SITE CHMOD).
        /// </summary>
        public void SetPermissions(int chmod)
        {
            Client.Run(async (f, ct) =>
            {
                await f.Chmod(RemotePath, chmod, ct).ConfigureAwait(false);
                return true;
            });
            Refresh();
        }

        /// <summary>
        /// Moves or renames the entry on its server.
        /// </summary>
        public void MoveTo(string destPath)
        {
            string dest = Normalize(destPath, this is FDirectoryInfo);
            string target = dest.Length > 1 ? dest.TrimEnd('/') : dest;
            Client.Run(async (f, ct) =>
            {
                await f.Rename(RemotePath, target, ct).ConfigureAwait(false);
                return true;
            });
            FullName = dest;
            Refresh();
        }

        /// <summary>
        /// Deletes the entry.
        /// </summary>
        public abstract void Delete();

        private protected abstract bool IsMatch(FtpListItem item);

        /// <summary>
        /// Runs one transfer: the handler is raised when it starts and with its final state.
        /// </summary>
        private protected async Task<bool> TransferAsync(TransferMessage message, FileTransferEventHandler handler, Func<CancellationToken, Task<bool>> job, CancellationToken cancellationToken)
        {
            message.State = TransferState.Started;
            handler?.Invoke(ClientID, new FileTransferEventArgs(ClientID, message));
            try
            {
                if (await job(cancellationToken).ConfigureAwait(false))
                {
                    message.Complete();
                }
                else
                {
                    message.State = TransferState.Failed;
                }
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                message.State = TransferState.Cancelled;
            }
            catch (Exception e) when (e is FtpException || e is IOException || e is UnauthorizedAccessException || e is SocketException || e is TimeoutException)
            {
                message.State = TransferState.Failed;
            }
            Refresh();
            handler?.Invoke(ClientID, new FileTransferEventArgs(ClientID, message));
            return message.State == TransferState.Completed;
        }

        internal static FFileSystemInfo FromListItem(FtpClient client, FtpListItem item)
        {
            return item.Type == FtpObjectType.Directory
                ? new FDirectoryInfo(client, item.FullName, item)
                : new FFileInfo(client, item.FullName, item);
        }

        internal static string Normalize(string path, bool directory)
        {
            string p = "/" + string.Join('/', (path ?? string.Empty).Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries));
            return directory && p.Length > 1 ? p + "/" : p;
        }

        private static string GetName(string path)
        {
            string p = path.TrimEnd('/');
            return p.Length == 0 ? "/" : p.Substring(p.LastIndexOf('/') + 1);
        }

        private static string GetParent(string path)
        {
            string p = path.TrimEnd('/');
            return p.Substring(0, p.LastIndexOf('/') + 1);
        }
    }
}
