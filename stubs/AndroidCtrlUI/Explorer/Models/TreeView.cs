/*
 * Stands in for the outside AndroidCtrlUI library. The folder tree of one device explorer with two
 * roots: "/" (the device's file system) and "[Device]" (its mount points). Refresh(path) finds the
 * item of a path on a worker thread, reloads it when it is open and selects it.
 */
using System;
using System.Collections.Generic;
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
    public sealed class TreeView : TreeViewBase<TreeView, TreeViewItem>, IDisposable
    {
        private bool _disposed;
        private CancellationTokenSource _cts;

        private ICommand _iCopy;
        private ICommand _iCreate;
        private ICommand _iCut;
        private ICommand _iDelete;
        private ICommand _iOnDrop;
        private ICommand _iPaste;
        private ICommand _iProperties;
        private ICommand _iTar;

        private readonly TreeViewItem _root;
        private readonly TreeViewItem _device;
        private readonly object syncReader = new();

        internal TreeView(Explorer baseModel)
        {
            BaseModel = baseModel;
            _device = new TreeViewItem(Explorer.DEVICE, Explorer.DEVICE, this);
            _root = new TreeViewItem(UPath.DirectorySeparator, UPath.DirectorySeparator, this);

            lock (ElementsSyncObject)
            {
                Elements.Add(_device);
                Elements.Add(_root);
            }
            _root.IsSelected = true;
            _root.IsExpanded = true;
        }

        internal Explorer BaseModel { get; }

        internal void SetBusy(bool mode) => IsBusy = mode;

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                try { _cts?.Cancel(); }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>Reloads the selected folder on a worker thread.</summary>
        public override void Refresh()
        {
            TreeViewItem item = SelectedItem;
            if (item != null)
                Task.Run(() => item.Refresh(CancellationToken.None));
        }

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

                    TreeViewItem item = SearchItem(path, path == Explorer.DEVICE ? _device : _root, true, StringComparison.Ordinal, cts.Token);
                    if (item != null && item.IsExpanded)
                        item.Refresh(cts.Token);

                    if (!cts.IsCancellationRequested)
                    {
                        SelectedItem = item;
                        callback?.Invoke(cts.Token);
                    }
                    IsBusy = false;
                }
            });
        }

        private static List<string> Paths(TreeViewItem item) =>
            item?.Info is ADirectoryInfo && item.Path != UPath.DirectorySeparator ? new List<string> { item.Path } : new List<string>();

        public override ICommand ICopy => _iCopy ??= new UICommand(p => BaseModel.SetClipboard(Paths(SelectedItem), DragDropEffects.Copy));

        public override ICommand ICut => _iCut ??= new UICommand(p => BaseModel.SetClipboard(Paths(SelectedItem), DragDropEffects.Move));

        public override ICommand IPaste => _iPaste ??= new UICommand(
            p => { if (SelectedItem?.IsFolder == true) BaseModel.HandleClipboard(SelectedItem.Path); },
            p => Clipboard.ContainsFileDropList());

        public override ICommand IDelete => _iDelete ??= new UICommand<string>(p =>
            BaseModel.Delete(Paths(SelectedItem), SelectedItem?.Parent?.Path ?? UPath.DirectorySeparator));

        public override ICommand ICreate => _iCreate ??= new UICommand<CreationMode>(p =>
        {
            if (SelectedItem?.IsFolder == true)
                BaseModel.Create(p, SelectedItem.Path);
        });

        public override ICommand IOnDrop => _iOnDrop ??= new UICommand<DragEventArgs>(p =>
        {
            if (SelectedItem?.IsFolder != true || p?.Data is not DataObject data || !data.ContainsFileDropList())
                return;

            if ((p.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy && (p.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
                p.Effects = DragDropEffects.Copy;
            else if ((p.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move && (p.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey)
                p.Effects = DragDropEffects.Move;
            else
                p.Effects = DragDropEffects.None;

            BaseModel.HandleDataObject(data, SelectedItem.Path, p.Effects);
            p.Handled = true;
        });

        public override ICommand IProperties => _iProperties ??= new UICommand(p =>
            BaseModel.ShowProperties(SelectedItem?.Info, SelectedItem?.Parent?.Path ?? SelectedItem?.Path));

        /// <summary>Packs the selected folder.</summary>
        public ICommand ITar => _iTar ??= new UICommand(p =>
            BaseModel.Tar(Paths(SelectedItem).ConvertAll(s => new TarItem(s, true)), true));
    }
}
