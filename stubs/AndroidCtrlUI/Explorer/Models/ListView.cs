/*
 * Stands in for the outside AndroidCtrlUI library. The file list of one device explorer: the items of
 * the current device directory, or the mount points at "[Device]". Refresh reads them through
 * AndroidCtrl on a worker thread (an earlier refresh still running is cancelled); the commands hand
 * open, edit, copy, cut, paste, delete, create, drop, tar and properties to the explorer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Explorer.Actions.Models;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.SoldeVik;

namespace AndroidCtrlUI.Explorer.Models
{
    public sealed class ListView : ListViewBase<ListView, ListViewItem>, IDisposable
    {
        private bool _disposed;
        private CancellationTokenSource _cts;

        private ICommand _iCopy;
        private ICommand _iCreate;
        private ICommand _iCut;
        private ICommand _iDelete;
        private ICommand _iOnDrop;
        private ICommand _iOpen;
        private ICommand _iPaste;
        private ICommand _iProperties;
        private ICommand _iTar;

        private readonly object syncReader = new();

        internal ListView(Explorer baseModel)
        {
            BaseModel = baseModel;
        }

        internal Explorer BaseModel { get; }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                try { _cts?.Cancel(); }
                catch (ObjectDisposedException) { }
            }
        }

        public override void Refresh() => Refresh(BaseModel.CurrentPath);

        public override void Refresh(string path, Action<CancellationToken> callback)
        {
            if (string.IsNullOrEmpty(path) || _disposed)
                return;

            try { _cts?.Cancel(); }
            catch (ObjectDisposedException) { }

            var cts = new CancellationTokenSource();
            _cts = cts;

            Task.Run(() =>
            {
                lock (syncReader)
                {
                    if (cts.IsCancellationRequested)
                        return;
                    IsBusy = true;

                    var items = new List<ListViewItem>();
                    if (path == Explorer.DEVICE)
                    {
                        foreach (AMountPointInfo mount in BaseModel.Client.Device.IO.GetMountPoints())
                            items.Add(new ListViewItem(mount, this));
                    }
                    else
                    {
                        foreach (AFileSystemInfo info in BaseModel.Client.Device.IO.DirectoryInfo(path).GetFileSystemInfos(cts.Token))
                            items.Add(new ListViewItem(info, this));
                    }

                    if (!cts.IsCancellationRequested)
                    {
                        SynchronizationContext.Send(_ => SelectedItems.Clear(), null);
                        lock (ElementsSyncObject)
                        {
                            Elements.Clear();
                            foreach (ListViewItem item in items)
                                Elements.Add(item);
                        }

                        FoldersCount = items.Count(i => i.ID is ElementType.Directory or ElementType.SymlinkDirectory or ElementType.SDCard or ElementType.Mount);
                        FilesCount = items.Count - FoldersCount;
                        Sort(cts.Token);
                        callback?.Invoke(cts.Token);
                        SynchronizationContext.Send(_ => BaseModel.InfoBar?.UpdateLocation(path), null);
                    }

                    IsBusy = false;
                }
            });
        }

        /// <summary>Paths of the selected files and folders (mount points are not copied or deleted).</summary>
        private List<string> SelectedPaths() =>
            SelectedItems.Where(i => i.ID != ElementType.Mount).Select(i => i.Path).ToList();

        public override ICommand IOpen => _iOpen ??= new UICommand<string>(p =>
        {
            ListViewItem item = SelectedItem;
            if (item == null)
                return;

            if (item.Info is AFileInfo file)
                BaseModel.Edit(file, p == "openas");
            else
                BaseModel.NavigateTo(item.Path);
        });

        public override ICommand ICopy => _iCopy ??= new UICommand(p => BaseModel.SetClipboard(SelectedPaths(), DragDropEffects.Copy));

        public override ICommand ICut => _iCut ??= new UICommand(p => BaseModel.SetClipboard(SelectedPaths(), DragDropEffects.Move));

        public override ICommand IPaste => _iPaste ??= new UICommand(
            p => BaseModel.HandleClipboard(p as string ?? BaseModel.CurrentPath),
            p => Clipboard.ContainsFileDropList());

        public override ICommand IDelete => _iDelete ??= new UICommand<string>(p => BaseModel.Delete(SelectedPaths(), BaseModel.CurrentPath));

        public override ICommand ICreate => _iCreate ??= new UICommand<CreationMode>(p => BaseModel.Create(p, BaseModel.CurrentPath));

        public override ICommand IOnDrop => _iOnDrop ??= new UICommand<DragEventArgs>(p =>
        {
            if (p?.Data is not DataObject data || !data.ContainsFileDropList())
                return;

            string dest = (p.OriginalSource as FrameworkElement)?.DataContext is ListViewItem item &&
                          item.ID is ElementType.Directory or ElementType.SymlinkDirectory or ElementType.SDCard or ElementType.Mount
                ? item.Path
                : BaseModel.CurrentPath;

            if ((p.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy && (p.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
                p.Effects = DragDropEffects.Copy;
            else if ((p.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move && (p.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey)
                p.Effects = DragDropEffects.Move;
            else
                p.Effects = DragDropEffects.None;

            BaseModel.HandleDataObject(data, dest, p.Effects);
            p.Handled = true;
        });

        public override ICommand IProperties => _iProperties ??= new UICommand(p =>
            BaseModel.ShowProperties(((p as ListViewItem) ?? SelectedItem)?.Info, BaseModel.CurrentPath));

        /// <summary>"tar" packs the selected items, "untar" unpacks the selected archives.</summary>
        public ICommand ITar => _iTar ??= new UICommand<string>(p =>
        {
            if (p == "tar")
                BaseModel.Tar(SelectedItems.Where(i => i.ID != ElementType.Mount).Select(i => new TarItem(i.Path, i.Info is ADirectoryInfo)), true);
            else if (p == "untar")
                BaseModel.Tar(SelectedItems.Where(i => i.IsArchive).Select(i => new TarItem(i.Path, false)), false);
        });
    }
}
