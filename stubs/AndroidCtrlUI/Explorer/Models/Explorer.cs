/*
 * Stands in for the outside AndroidCtrlUI library. The file explorer of one device on SharedUI's
 * explorer bases: address bar, folder tree, file list and info bar over the device's files, read
 * through AndroidCtrl's ADirectoryInfo / AFileInfo / AMountPointInfo. "[Device]" is the device's own
 * root and lists its mount points, as "Computer" lists the drives of the local explorer. Copying,
 * deleting, editing, properties and tar are handed to the host through the multi-device explorer's
 * hooks and copy handlers; drags and the clipboard carry the text "android", the device paths and the
 * source DeviceInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Explorer.Actions.Models;
using AndroidCtrlUI.Internal;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.Explorer.Shares.Models;
using Res = AndroidCtrlUI.Properties.Resources;

namespace AndroidCtrlUI.Explorer.Models
{
    public sealed class Explorer : ExplorerBase<TreeView, TreeViewItem, ListView, ListViewItem, InfoBar>, IDisposable
    {
        /// <summary>Path of the device's root, which lists its mount points.</summary>
        public const string DEVICE = "[Device]";

        private bool _disposed;
        private bool _useMediaScanner = true;
        private IDeviceInfo _device;

        internal Explorer(MultiExplorerModel owner, IDeviceInfo device)
        {
            Owner = owner;
            _device = device;
            Client = Clients.Get(device);

            Reset();
            owner.ApplyCopyHandler(this);
        }

        /// <summary>Gets the device this explorer browses.</summary>
        public IDeviceInfo Device
        {
            get => _device;
            internal set { _device = value; OnPropertyChanged(); }
        }

        /// <summary>Gets or sets whether changed media files are announced to the device's media scanner.</summary>
        public bool UseMediaScanner
        {
            get => _useMediaScanner;
            set { if (_useMediaScanner != value) { _useMediaScanner = value; OnPropertyChanged(); } }
        }

        internal IADBClient Client { get; }

        internal MultiExplorerModel Owner { get; }

        public override void NavigateTo(string path)
        {
            if (_disposed || string.IsNullOrEmpty(path))
                return;

            if (path != DEVICE)
            {
                path = UPath.AdjustDirectory(path);
                if (path != CurrentPath && !Client.Device.IO.DirectoryInfo(path).Exists)
                    return;
            }

            if (path == CurrentPath)
                return;

            ListView.Mode = path == DEVICE ? ListMode.Drives : ListMode.Filesystem;
            CurrentPath = path;
            AddressBar.Add(path);

            if (SyncTreeView)
                TreeView.Refresh(path);
            ListView.Refresh(path);
        }

        public override void NavigateToParent()
        {
            if (CurrentPath == DEVICE)
                return;
            NavigateTo(CurrentPath == UPath.DirectorySeparator ? DEVICE : UPath.GetDirectory(CurrentPath));
        }

        /// <summary>
        /// Hands dropped or pasted items to the copy handler registered for their sender; items
        /// without a sender (dropped from the desktop) go to the "local" handler.
        /// </summary>
        public override void HandleDataObject(IDataObject obj, string dest, DragDropEffects effects)
        {
            if (string.IsNullOrEmpty(dest) || dest == DEVICE || obj == null || !obj.GetDataPresent(DataFormats.FileDrop))
                return;

            string[] fileDrop = (string[])obj.GetData(DataFormats.FileDrop);
            if (!(fileDrop?.Length > 0))
                return;

            string sender = obj.GetData(DataFormats.Text) as string;
            bool move = (effects & DragDropEffects.Copy) != DragDropEffects.Copy && (effects & DragDropEffects.Move) == DragDropEffects.Move;

            foreach (CopyHandler handler in CopyHandler.ToList())
            {
                if (string.IsNullOrEmpty(sender) && handler.Sender == "local")
                {
                    handler.Action(this, null, "local", "android", dest, fileDrop, move);
                    return;
                }
                if (sender == handler.Sender && obj.GetDataPresent(handler.DataType))
                {
                    handler.Action(this, obj.GetData(handler.DataType), sender, "android", dest, fileDrop, move);
                    return;
                }
            }
        }

        public override void Reset(bool onlyTreeList = false)
        {
            CurrentPath = UPath.DirectorySeparator;
            if (!onlyTreeList)
            {
                AddressBar = new AddressBar(NavigateTo, NavigateToParent, CurrentPath,
                    new[]
                    {
                        new AddressBarSpecialFolderItem(UPath.DirectorySeparator, UPath.DirectorySeparator, null),
                        new AddressBarSpecialFolderItem(DEVICE, DEVICE, null),
                        new AddressBarSpecialFolderItem("sdcard", "/sdcard/", null),
                    });
            }
            TreeView?.Dispose(); TreeView = new TreeView(this);
            ListView?.Dispose(); ListView = new ListView(this) { Mode = ListMode.Filesystem };
            InfoBar = new InfoBar(ListView);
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

        /// <summary>Builds the drag and clipboard data: sender "android", the paths and the source device.</summary>
        internal DataObject CreateDataObject(IEnumerable<string> paths)
        {
            var data = new DataObject();
            data.SetData(DataFormats.Text, "android");
            data.SetData(DataFormats.FileDrop, paths.ToArray());
            data.SetData(typeof(DeviceInfo), Device as DeviceInfo ??
                new DeviceInfo(Device.Mode, Device.Serial, Device.State, Device.Product, Device.Model, Device.Device, Device.TransportID, Device.IP, Device.Port));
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

        internal void Delete(IList<string> paths, string refreshPath)
        {
            if (paths.Count > 0)
                Owner.WindowDelete?.Invoke(this, Device, paths, UseMediaScanner, refreshPath);
        }

        internal void Edit(AFileInfo file, bool openAs) => Owner.WindowEdit?.Invoke(this, file, openAs);

        internal void ShowProperties(object info, string refreshPath)
        {
            if (info != null)
                Owner.WindowProperties?.Invoke(this, info, refreshPath);
        }

        /// <summary>Asks the host to pack the items (<paramref name="compress"/>) or unpack the archives.</summary>
        internal void Tar(IEnumerable<TarItem> items, bool compress)
        {
            var list = items.ToList();
            if (list.Count > 0)
                Owner.WindowTar?.Invoke(this, Device, list, compress, UseMediaScanner, CurrentPath);
        }

        /// <summary>Creates a new folder or text file with a free name in <paramref name="directory"/>.</summary>
        internal void Create(CreationMode mode, string directory)
        {
            if (directory == DEVICE || (mode != CreationMode.Directory && mode != CreationMode.TXT))
                return;

            Task.Run(() =>
            {
                string name = Res.GetString(mode == CreationMode.Directory ? "explorer_new_folder" : "explorer_new_txt");
                string path = UPath.Combine(directory, name);
                for (int i = 2; Clients.Resolve(Client, path).Exists; i++)
                    path = UPath.Combine(directory, mode == CreationMode.Directory ? $"{name} ({i})" : $"{System.IO.Path.GetFileNameWithoutExtension(name)} ({i}){System.IO.Path.GetExtension(name)}");

                bool done;
                if (mode == CreationMode.Directory)
                {
                    done = Client.Device.IO.DirectoryInfo(path).Create();
                }
                else
                {
                    AFileInfo file = Client.Device.IO.FileInfo(path);
                    using (file.Create()) { }
                    file.Refresh();
                    done = file.Exists;
                }

                if (!done)
                {
                    Clients.Post(SynchronizationContext, () => MessageBox.Show(Res.GetString("error_create_fail"), Res.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error));
                    return;
                }
                TreeView.Refresh(directory);
                if (CurrentPath == directory)
                    ListView.Refresh();
            });
        }

        /// <summary>Gets the element type SharedUI uses for a device item.</summary>
        internal static ElementType ToElementType(AFileSystemInfo info) => info.GetCache()?.ID switch
        {
            FileType.Directory => ElementType.Directory,
            FileType.SymlinkDirectory => ElementType.SymlinkDirectory,
            FileType.SymlinkFile => ElementType.SymlinkFile,
            FileType.SDCard => ElementType.SDCard,
            _ => info is ADirectoryInfo ? ElementType.Directory : ElementType.File,
        };

        #endregion
    }
}
