/*
 * Stand-in for the outside FtpCtrlUI library: the file explorer of one FTP connection on SharedUI's
 * explorer bases: address bar, folder tree, file list and info bar over the server's files, read
 * through FtpCtrl's FDirectoryInfo / FFileInfo. Directory paths end with '/'. Copying, deleting and
 * properties are handed to the host through the multi-explorer's hooks and copy handlers; drags and
 * the clipboard carry the text "ftp", the remote paths and (as string) the id of this connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FtpCtrl;
using FtpCtrl.IO;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.Explorer.Shares.Models;

namespace FtpCtrlUI.Explorer.Models
{
    public sealed class Explorer : ExplorerBase<TreeView, TreeViewItem, ListView, ListViewItem, InfoBar>, IDisposable
    {
        private bool _disposed;

        internal Explorer(MultiExplorerModel owner, IFtpClient client, string name)
        {
            Owner = owner;
            Client = client;
            Name = name;
            Reset();
        }

        /// <summary>Id of the FtpCtrl client of this connection.</summary>
        public string ID => Client.ID;

        /// <summary>Name of the server (tab header).</summary>
        public string Name { get; }

        internal IFtpClient Client { get; }

        internal MultiExplorerModel Owner { get; }

        public override void NavigateTo(string path)
        {
            if (_disposed || string.IsNullOrEmpty(path))
                return;

            FDirectoryInfo dir = Client.IO.DirectoryInfo(path);
            if (dir.FullName == CurrentPath)
                return;
            try
            {
                if (!dir.Exists)
                    return;
            }
            catch (Exception e) when (UIHelper.IsFtpError(e))
            {
                UIHelper.ShowError(e.Message);
                return;
            }

            CurrentPath = dir.FullName;
            AddressBar.Add(CurrentPath);
            if (SyncTreeView)
                TreeView.Refresh(CurrentPath);
            ListView.Refresh(CurrentPath);
        }

        public override void NavigateToParent()
        {
            if (CurrentPath != "/")
                NavigateTo(Client.IO.DirectoryInfo(CurrentPath).Parent.FullName);
        }

        /// <summary>
        /// Hands dropped or pasted items to the copy handler registered for their sender; items
        /// without a sender (dropped from the desktop) go to the "local" handler. The receiver is
        /// "ftp", or this connection's id when the items come from another connection.
        /// </summary>
        public override void HandleDataObject(IDataObject obj, string dest, DragDropEffects effects)
        {
            if (string.IsNullOrEmpty(dest) || obj == null || !obj.GetDataPresent(DataFormats.FileDrop))
                return;

            string[] fileDrop = (string[])obj.GetData(DataFormats.FileDrop);
            if (!(fileDrop?.Length > 0))
                return;

            string sender = obj.GetData(DataFormats.Text) as string;
            bool move = (effects & DragDropEffects.Copy) != DragDropEffects.Copy && (effects & DragDropEffects.Move) == DragDropEffects.Move;
            string receiver = sender == "ftp" && obj.GetData(typeof(string)) is string source && source != ID ? ID : "ftp";

            foreach (CopyHandler handler in CopyHandler.ToList())
            {
                if (string.IsNullOrEmpty(sender) && handler.Sender == "local")
                {
                    handler.Action(this, null, "local", receiver, dest, fileDrop, move);
                    return;
                }
                if (sender == handler.Sender && obj.GetDataPresent(handler.DataType))
                {
                    handler.Action(this, obj.GetData(handler.DataType), sender, receiver, dest, fileDrop, move);
                    return;
                }
            }
        }

        public override void Reset(bool onlyTreeList = false)
        {
            CurrentPath = "/";
            if (!onlyTreeList)
                AddressBar = new AddressBar(NavigateTo, NavigateToParent, CurrentPath);
            TreeView?.Dispose(); TreeView = new TreeView(this);
            ListView?.Dispose(); ListView = new ListView(this) { Mode = ListMode.Filesystem };
            InfoBar = new InfoBar(ListView);
            ListView.Refresh(CurrentPath);
        }

        /// <summary>Reloads the folder tree at the shown folder and the file list.</summary>
        public void Refresh()
        {
            TreeView.Refresh(CurrentPath, ct => TreeView.SelectedItem?.Refresh(ct));
            ListView.Refresh(CurrentPath);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                ListView?.Dispose();
                TreeView?.Dispose();
            }
        }

        #region Jobs the views hand on

        /// <summary>Builds the drag and clipboard data: sender "ftp", the remote paths and this connection's id.</summary>
        internal DataObject CreateDataObject(IEnumerable<string> paths)
        {
            var data = new DataObject();
            data.SetData(DataFormats.Text, "ftp");
            data.SetData(DataFormats.FileDrop, paths.ToArray());
            data.SetData(typeof(string), ID);
            return data;
        }

        /// <summary>Puts <paramref name="paths"/> on the clipboard to be copied or moved.</summary>
        internal void SetClipboard(IList<string> paths, DragDropEffects effect)
        {
            if (paths.Count == 0)
                return;
            DataObject data = CreateDataObject(paths);
            data.SetData(effect);
            Clipboard.Clear();
            Clipboard.SetDataObject(data);
        }

        internal void Delete(IList<string> paths)
        {
            if (paths.Count > 0)
                Owner.WindowDelete?.Invoke(this, ID, paths, CurrentPath);
        }

        internal void ShowProperties(FFileSystemInfo info)
        {
            if (info != null)
                Owner.WindowProperties?.Invoke(this, info, CurrentPath);
        }

        /// <summary>
        /// Creates a folder or an empty text file in <paramref name="directory"/> under a free
        /// default name.
        /// </summary>
        /// <returns>The new item's path, or null when it could not be made.</returns>
        internal string Create(string directory, CreationMode mode)
        {
            if (mode != CreationMode.Directory && mode != CreationMode.TXT)
                return null;
            try
            {
                FDirectoryInfo dir = Client.IO.DirectoryInfo(directory);
                var names = new HashSet<string>(dir.GetFileSystemInfos().Select(i => i.Name), StringComparer.Ordinal);
                string name = UIHelper.GetString(mode == CreationMode.Directory ? "explorer_new_folder" : "explorer_new_txt");
                string stem = Path.GetFileNameWithoutExtension(name), ext = Path.GetExtension(name);
                for (int n = 2; names.Contains(name); n++)
                    name = $"{stem} ({n}){ext}";

                if (mode == CreationMode.Directory)
                {
                    FDirectoryInfo created = Client.IO.DirectoryInfo(dir.FullName + name);
                    created.Create();
                    return created.FullName;
                }
                string temp = System.IO.Path.GetTempFileName();
                try
                {
                    FFileInfo created = Client.IO.FileInfo(dir.FullName + name);
                    return Task.Run(() => created.PushFromAsync(new FileInfo(temp), null, CancellationToken.None)).GetAwaiter().GetResult() ? created.FullName : null;
                }
                finally
                {
                    File.Delete(temp);
                }
            }
            catch (Exception e) when (UIHelper.IsFtpError(e))
            {
                UIHelper.ShowError(e.Message);
                return null;
            }
        }

        #endregion
    }
}
