/*
 * Stand-in for the outside FtpCtrlUI library: the folder tree of one FTP connection. Its single
 * root is the server's "/"; folders load when expanded. Copy, cut, paste, drop, delete, create and
 * properties act on the selected folder.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.SoldeVik;

namespace FtpCtrlUI.Explorer.Models
{
    public sealed class TreeView : TreeViewBase<TreeView, TreeViewItem>, IDisposable
    {
        private bool _disposed;
        private CancellationTokenSource _cts;
        private readonly object syncReader = new object();

        private ICommand _iCopy;
        private ICommand _iCreate;
        private ICommand _iCut;
        private ICommand _iDelete;
        private ICommand _iOnDrop;
        private ICommand _iOnKeyDown;
        private ICommand _iPaste;
        private ICommand _iProperties;

        internal TreeView(Explorer baseModel)
        {
            BaseModel = baseModel;
            lock (ElementsSyncObject)
                Elements.Add(new TreeViewItem(baseModel.Client.IO.DirectoryInfo("/"), null, this));
        }

        internal Explorer BaseModel { get; }

        internal void SetBusy(bool mode) => IsBusy = mode;

        /// <summary>Selects the folder at <paramref name="path"/>, loading the folders on the way.</summary>
        public override void Refresh(string path, Action<CancellationToken> callback)
        {
            if (_disposed || string.IsNullOrEmpty(path) || Elements.Count == 0)
                return;
            if (IsBusy)
                _cts?.Cancel();

            Task.Factory.StartNew(() =>
            {
                lock (syncReader)
                {
                    IsBusy = true;
                    using (_cts = new CancellationTokenSource())
                    {
                        TreeViewItem item = SearchItem(path, Elements[0], true, StringComparison.Ordinal, _cts.Token);
                        if (!_cts.IsCancellationRequested)
                        {
                            if (item != null)
                                SynchronizationContext.Send(x => item.IsSelected = true, null);
                            callback?.Invoke(_cts.Token);
                            IsBusy = false;
                        }
                    }
                    _cts = null;
                }
            }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                try
                {
                    _cts?.Cancel();
                }
                catch (ObjectDisposedException) { }
            }
        }

        public override ICommand ICopy => _iCopy ??= new UICommand(p =>
        {
            if (SelectedItem != null)
                BaseModel.SetClipboard(new[] { SelectedItem.Path }, DragDropEffects.Copy);
        });

        public override ICommand ICut => _iCut ??= new UICommand(p =>
        {
            if (SelectedItem?.ID == ElementType.Directory)
                BaseModel.SetClipboard(new[] { SelectedItem.Path }, DragDropEffects.Move);
        });

        public override ICommand IPaste => _iPaste ??= new UICommand(p =>
        {
            if (SelectedItem != null)
                BaseModel.HandleClipboard(SelectedItem.Path);
        }, p => Clipboard.ContainsFileDropList());

        public override ICommand IDelete => _iDelete ??= new UICommand(p =>
        {
            if (SelectedItem?.ID == ElementType.Directory)
                BaseModel.Delete(new[] { SelectedItem.Path });
        });

        public override ICommand ICreate => _iCreate ??= new UICommand<CreationMode>(p =>
        {
            TreeViewItem parent = SelectedItem;
            if (parent == null || p != CreationMode.Directory)
                return;
            string path = BaseModel.Create(parent.Path, p);
            if (path == null)
                return;
            Task.Run(() =>
            {
                parent.Refresh(CancellationToken.None);
                foreach (TreeViewItem item in parent.Children)
                {
                    if (item?.Path == path)
                    {
                        SynchronizationContext.Send(x => { item.IsSelected = true; item.IsRename = true; }, null);
                        break;
                    }
                }
            });
            if (BaseModel.CurrentPath == parent.Path)
                BaseModel.ListView.Refresh();
        });

        public override ICommand IOnDrop => _iOnDrop ??= new UICommand<DragEventArgs>(p =>
        {
            string dest = ((p?.OriginalSource as FrameworkElement)?.DataContext as TreeViewItem)?.Path ?? SelectedItem?.Path;
            if (dest == null || !(p.Data is DataObject data) || !data.ContainsFileDropList())
                return;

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
        {
            if (SelectedItem?.ID == ElementType.Directory)
                BaseModel.ShowProperties(SelectedItem.Info);
        });

        public override ICommand IOnKeyDown => _iOnKeyDown ??= new UICommand<KeyEventArgs>(p =>
        {
            base.IOnKeyDown.Execute(p);
            if (p.Handled || SelectedItem == null || SelectedItem.IsRename)
                return;

            if (p.Key == Key.F5)
            {
                TreeViewItem item = SelectedItem;
                Task.Run(() => item.Refresh(CancellationToken.None));
                p.Handled = true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                ICommand command = p.Key switch { Key.C => ICopy, Key.X => ICut, Key.V => IPaste, _ => null };
                if (command?.CanExecute(null) == true)
                {
                    command.Execute(null);
                    p.Handled = true;
                }
            }
        });
    }
}
