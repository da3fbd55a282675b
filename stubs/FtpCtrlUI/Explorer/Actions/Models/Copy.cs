/*
 * Stand-in for the outside FtpCtrlUI library: copies or moves dropped or pasted items, in the
 * direction sender -> receiver: "ftp" -> "local" downloads, "local" -> "ftp" uploads, "ftp" -> "ftp"
 * copies (through a local temporary file) or moves (rename) on the same server, and "ftp" -> the id
 * of another connection copies between two servers. Folders are copied with all they hold. Each file
 * transfer shows in Transfers; failures are listed at the end, then onClose is raised (without onClose,
 * the window that shows the model is closed).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using FtpCtrl;
using FtpCtrl.IO;
using SharedUI.Base;
using SharedUI.SoldeVik;

namespace FtpCtrlUI.Explorer.Actions.Models
{
    public sealed class Copy : INotify, IDisposable
    {
        private readonly CancellationTokenSource _cts = new();
        private readonly object _sync = new();
        private readonly EventHandler _onClose;
        private bool _isRunning = true;
        private int _done;
        private ICommand _iCancel;

        public Copy(string server, string sender, string receiver, string destDirName, string[] data, bool moveElements, EventHandler onClose)
        {
            IsMove = moveElements;
            Destination = destDirName;
            Total = data.Count(d => !string.IsNullOrEmpty(d));
            _onClose = onClose;
            BindingOperations.EnableCollectionSynchronization(Transfers, _sync);
            Task.Run(() => RunAsync(server, sender, receiver, destDirName, data));
        }

        /// <summary>The file transfers, as they start.</summary>
        public ObservableCollection<ITransferMessage> Transfers { get; } = new();

        public bool IsMove { get; }

        public string Destination { get; }

        /// <summary>Number of dropped items.</summary>
        public int Total { get; }

        /// <summary>Number of dropped items handled so far.</summary>
        public int Done
        {
            get => _done;
            private set { _done = value; OnPropertyChanged(); }
        }

        public bool IsRunning
        {
            get => _isRunning;
            private set { _isRunning = value; OnPropertyChanged(); }
        }

        public ICommand ICancel => _iCancel ??= new UICommand(p => Cancel(), p => IsRunning);

        public void Dispose() => Cancel();

        private void Cancel()
        {
            try
            {
                _cts.Cancel();
            }
            catch (ObjectDisposedException) { }
        }

        private async Task RunAsync(string server, string sender, string receiver, string dest, string[] data)
        {
            var failed = new List<string>();
            IFtpClient client = FtpManager.Get(server);
            IFtpClient target = receiver is "ftp" or "local" ? client : FtpManager.Get(receiver);
            foreach (string item in data.Where(d => !string.IsNullOrEmpty(d)))
            {
                if (_cts.IsCancellationRequested)
                    break;
                bool ok = false;
                try
                {
                    if (client != null && target != null)
                        ok = await CopyItemAsync(client, target, sender == "ftp", receiver == "local", dest, item);
                }
                catch (Exception e) when (UIHelper.IsFtpError(e))
                {
                }
                if (!ok && !_cts.IsCancellationRequested)
                    failed.Add(item);
                Done++;
            }
            IsRunning = false;
            if (failed.Count > 0)
                Application.Current?.Dispatcher.Invoke(() => UIHelper.ShowError(UIHelper.GetString("error_copy") + "\n" + string.Join("\n", failed)));
            if (_onClose != null)
                _onClose(this, EventArgs.Empty);
            else
                Application.Current?.Dispatcher.Invoke(() => Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == this)?.Close());
        }

        private async Task<bool> CopyItemAsync(IFtpClient client, IFtpClient target, bool fromServer, bool toLocal, string dest, string item)
        {
            if (!fromServer)
            {
                bool isDir = Directory.Exists(item);
                string name = Path.GetFileName(item.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                string remote = target.IO.DirectoryInfo(dest).FullName + name + (isDir ? "/" : string.Empty);
                if (!await UploadAsync(target, item, remote))
                    return false;
                if (IsMove)
                {
                    if (isDir)
                        Directory.Delete(item, true);
                    else
                        File.Delete(item);
                }
                return true;
            }

            FFileSystemInfo src = UIHelper.Remote(client, item);
            if (toLocal)
            {
                if (!await DownloadAsync(src, Path.Combine(dest, src.Name)))
                    return false;
            }
            else
            {
                string destPath = target.IO.DirectoryInfo(dest).FullName + src.Name + (src is FDirectoryInfo ? "/" : string.Empty);
                if (IsMove && target == client)
                {
                    src.MoveTo(destPath);
                    return true;
                }
                if (!await CopyRemoteAsync(src, target, destPath))
                    return false;
            }
            if (IsMove)
                src.Delete();
            return true;
        }

        private async Task<bool> DownloadAsync(FFileSystemInfo src, string localPath)
        {
            if (src is FFileInfo file)
                return await file.PullToAsync(new FileInfo(localPath), OnTransfer, _cts.Token);

            Directory.CreateDirectory(localPath);
            bool ok = true;
            foreach (FFileSystemInfo child in ((FDirectoryInfo)src).GetFileSystemInfos())
            {
                if (_cts.IsCancellationRequested)
                    return false;
                ok &= await DownloadAsync(child, Path.Combine(localPath, child.Name));
            }
            return ok;
        }

        private async Task<bool> UploadAsync(IFtpClient target, string localPath, string remotePath)
        {
            if (File.Exists(localPath))
                return await target.IO.FileInfo(remotePath).PushFromAsync(new FileInfo(localPath), OnTransfer, _cts.Token);

            target.IO.DirectoryInfo(remotePath).Create();
            bool ok = true;
            foreach (FileSystemInfo child in new DirectoryInfo(localPath).EnumerateFileSystemInfos())
            {
                if (_cts.IsCancellationRequested)
                    return false;
                ok &= await UploadAsync(target, child.FullName, remotePath + child.Name + (child is DirectoryInfo ? "/" : string.Empty));
            }
            return ok;
        }

        private async Task<bool> CopyRemoteAsync(FFileSystemInfo src, IFtpClient target, string destPath)
        {
            if (src is FFileInfo file)
                return await file.CopyToAsync(target.IO.FileInfo(destPath), OnTransfer, _cts.Token);

            // A folder copied into itself on the same server would never end.
            if (src.ClientID == target.ID && destPath.StartsWith(src.FullName, StringComparison.Ordinal))
                return false;
            target.IO.DirectoryInfo(destPath).Create();
            bool ok = true;
            foreach (FFileSystemInfo child in ((FDirectoryInfo)src).GetFileSystemInfos())
            {
                if (_cts.IsCancellationRequested)
                    return false;
                ok &= await CopyRemoteAsync(child, target, destPath + child.Name + (child is FDirectoryInfo ? "/" : string.Empty));
            }
            return ok;
        }

        private void OnTransfer(object sender, FileTransferEventArgs e)
        {
            if (e.Message.State == TransferState.Started)
            {
                lock (_sync)
                    Transfers.Add(e.Message);
            }
        }
    }
}
