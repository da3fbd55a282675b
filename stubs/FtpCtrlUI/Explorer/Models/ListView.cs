/*
 * Stand-in for the outside FtpCtrlUI library: the file list of one FTP connection, the folders and
 * files of the shown folder. Opening a folder navigates there; opening a file downloads it to a
 * temporary folder and opens it with the program the system chooses. Copy, cut, paste, drop,
 * delete, create and properties act on the selected items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using FtpCtrl.IO;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.SoldeVik;

namespace FtpCtrlUI.Explorer.Models
{
    public sealed class ListView : ListViewBase<ListView, ListViewItem>, IDisposable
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
        private ICommand _iOpen;
        private ICommand _iPaste;
        private ICommand _iProperties;

        internal ListView(Explorer baseModel)
        {
            BaseModel = baseModel;
        }

        internal Explorer BaseModel { get; }

        private IList<string> SelectedPaths => SelectedItems.Select(i => i.Path).ToList();

        public override void Refresh() => Refresh(BaseModel.CurrentPath);

        /// <summary>Lists the folder at <paramref name="path"/>; a running listing is cancelled.</summary>
        public override void Refresh(string path, Action<CancellationToken> callback)
        {
            if (_disposed || string.IsNullOrEmpty(path))
                return;
            try
            {
                _cts?.Cancel();
            }
            catch (ObjectDisposedException) { }

            Task.Factory.StartNew(() =>
            {
                lock (syncReader)
                {
                    using (_cts = new CancellationTokenSource())
                    {
                        CancellationToken token = _cts.Token;
                        IsBusy = true;
                        var items = new List<ListViewItem>();
                        try
                        {
                            foreach (FFileSystemInfo info in BaseModel.Client.IO.DirectoryInfo(path).GetFileSystemInfos())
                                items.Add(new ListViewItem(info, this));
                        }
                        catch (Exception e) when (UIHelper.IsFtpError(e))
                        {
                            SynchronizationContext.Post(x => UIHelper.ShowError(e.Message), null);
                        }
                        if (!token.IsCancellationRequested)
                        {
                            SynchronizationContext.Send(x => SelectOnly(null), null);
                            lock (ElementsSyncObject)
                            {
                                Elements.Clear();
                                foreach (ListViewItem item in items)
                                    Elements.Add(item);
                            }
                            FoldersCount = items.Count(i => i.ID == ElementType.Directory);
                            FilesCount = items.Count - FoldersCount;
                            Sort(token);
                            SynchronizationContext.Send(x => BaseModel.InfoBar?.UpdateLocation(path), null);
                            callback?.Invoke(token);
                        }
                        IsBusy = false;
                    }
                    _cts = null;
                }
            }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        /// <summary>Makes <paramref name="item"/> the only selected item; null clears the selection.</summary>
        private void SelectOnly(ListViewItem item)
        {
            foreach (ListViewItem i in SelectedItems.ToList())
                i.IsSelected = false;
            SelectedItem = null;
            if (item != null)
                item.IsSelected = true;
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

        /// <summary>"open" or "openas": navigates into a folder, or downloads and opens a file.</summary>
        public override ICommand IOpen => _iOpen ??= new UICommandSemiAsync<string>(async p =>
        {
            ListViewItem item = SelectedItem;
            if (item == null)
                return;
            if (item.ID == ElementType.Directory)
            {
                BaseModel.NavigateTo(item.Path);
                return;
            }
            var local = new FileInfo(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FtpCtrlUI", BaseModel.ID, item.Name));
            local.Directory.Create();
            if (await ((FFileInfo)item.Info).PullToAsync(local, null, CancellationToken.None))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(local.FullName) { UseShellExecute = true, Verb = p == "openas" ? "openas" : string.Empty });
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    UIHelper.ShowError(e.Message);
                }
            }
            else
            {
                UIHelper.ShowError(string.Format(UIHelper.GetString("error_download"), item.Path));
            }
        });

        public override ICommand ICopy => _iCopy ??= new UICommand(p => BaseModel.SetClipboard(SelectedPaths, DragDropEffects.Copy));

        public override ICommand ICut => _iCut ??= new UICommand(p => BaseModel.SetClipboard(SelectedPaths, DragDropEffects.Move));

        /// <summary>Pastes into the folder given as parameter, or into the shown folder.</summary>
        public override ICommand IPaste => _iPaste ??= new UICommand(p =>
            BaseModel.HandleClipboard(p as string ?? BaseModel.CurrentPath), p => Clipboard.ContainsFileDropList());

        public override ICommand IDelete => _iDelete ??= new UICommand(p => BaseModel.Delete(SelectedPaths));

        public override ICommand ICreate => _iCreate ??= new UICommand<CreationMode>(p =>
        {
            string path = BaseModel.Create(BaseModel.CurrentPath, p);
            if (path != null)
                Refresh(BaseModel.CurrentPath, ct =>
                {
                    ListViewItem item = Elements.FirstOrDefault(i => i.Path == path);
                    if (item != null)
                        SynchronizationContext.Send(x => { SelectOnly(item); item.IsRename = true; }, null);
                });
        });

        public override ICommand IOnDrop => _iOnDrop ??= new UICommand<DragEventArgs>(p =>
        {
            if (!(p?.Data is DataObject data) || !data.ContainsFileDropList())
                return;
            string dest = (p.OriginalSource as FrameworkElement)?.DataContext is ListViewItem { ID: ElementType.Directory } target ? target.Path : BaseModel.CurrentPath;

            if ((p.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy && (p.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
                p.Effects = DragDropEffects.Copy;
            else if ((p.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move && (p.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey)
                p.Effects = DragDropEffects.Move;
            else
                p.Effects = DragDropEffects.None;

            BaseModel.HandleDataObject(data, dest, p.Effects);
            p.Handled = true;
        });

        /// <summary>Properties of the item given as parameter, or of the selected item.</summary>
        public override ICommand IProperties => _iProperties ??= new UICommand(p =>
            BaseModel.ShowProperties((p as ListViewItem ?? SelectedItem)?.Info));

        public override ICommand IOnKeyDown => _iOnKeyDown ??= new UICommand<KeyEventArgs>(p =>
        {
            base.IOnKeyDown.Execute(p);
            if (p.Handled || (SelectedItem?.IsRename ?? false))
                return;

            ICommand command = null;
            object parameter = null;
            if (p.Key == Key.F5)
                command = IRefresh;
            else if (p.Key == Key.Enter)
                (command, parameter) = (IOpen, "open");
            else if (p.Key == Key.Back)
                BaseModel.NavigateToParent();
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                command = p.Key switch { Key.C => ICopy, Key.X => ICut, Key.V => IPaste, _ => null };

            if (command?.CanExecute(parameter) == true)
                command.Execute(parameter);
            p.Handled = command != null || p.Key == Key.Back;
        });
    }
}
