/*
 * Stand-in for the outside FtpCtrlUI library: one folder of the FTP folder tree (the root "/" or a
 * directory), backed by an FDirectoryInfo. Children load from the server on expand; a click
 * navigates the explorer there; renaming moves the folder on the server; dragging carries the
 * folder's path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FtpCtrl.IO;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.SoldeVik;

namespace FtpCtrlUI.Explorer.Models
{
    public sealed class TreeViewItem : TreeViewItemBase<TreeViewItem, TreeView>
    {
        private FDirectoryInfo _di;
        private string _editName;
        private bool _isRename;
        private ICommand _iOnMouseLeftButtonUp;
        private ICommand _iOnMouseMove;
        private readonly object syncReader = new object();

        internal TreeViewItem(FDirectoryInfo directoryInfo, TreeViewItem parent, TreeView rootModel) : base(rootModel)
        {
            _di = directoryInfo;
            Parent = parent;
            ID = parent == null ? ElementType.Root : ElementType.Directory;
            if (parent == null)
            {
                IsSelected = true;
                IsExpanded = true;
            }
        }

        /// <summary>The remote directory.</summary>
        public FDirectoryInfo Info => _di;

        public override IEnumerable<object> ContextMenu
        {
            get
            {
                yield return new MenuItem { Header = UIHelper.GetString("general_refresh"), Command = RootModel.IRefresh };
                yield return new Separator();
                if (ID == ElementType.Directory)
                    yield return new MenuItem { Header = UIHelper.GetString("general_cut"), Command = RootModel.ICut };
                yield return new MenuItem { Header = UIHelper.GetString("general_copy"), Command = RootModel.ICopy };
                yield return new MenuItem { Header = UIHelper.GetString("general_paste"), Command = RootModel.IPaste };
                yield return new Separator();
                yield return new MenuItem { Header = UIHelper.GetString("explorer_new_folder_menu"), Command = RootModel.ICreate, CommandParameter = CreationMode.Directory };
                if (ID == ElementType.Directory)
                {
                    yield return new MenuItem { Header = UIHelper.GetString("general_delete"), Command = RootModel.IDelete };
                    yield return new MenuItem { Header = UIHelper.GetString("general_rename"), Command = IRename };
                    yield return new Separator();
                    yield return new MenuItem { Header = UIHelper.GetString("general_properties"), Command = RootModel.IProperties };
                }
            }
        }

        public override bool IsRename
        {
            get => _isRename;
            set
            {
                if (ID == ElementType.Directory && _isRename != value)
                {
                    _editName = value ? Name : string.Empty;
                    _isRename = value;
                    OnPropertyChanged(nameof(IsRename));
                }
            }
        }

        public override string Name
        {
            get => IsRename ? _editName : _di.Name;
            set
            {
                if (_editName != value)
                {
                    _editName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public override string Path => _di.FullName;

        /// <summary>Loads the sub-folders from the server.</summary>
        public override void Refresh(CancellationToken cancellationToken)
        {
            lock (syncReader)
            {
                IsExpanding = true;
                RootModel.SetBusy(true);
                try
                {
                    // Items are made outside the lock: their constructor waits for the UI thread,
                    // which may be waiting for the lock.
                    var items = new List<TreeViewItem>();
                    foreach (FDirectoryInfo dir in _di.GetFileSystemInfos().OfType<FDirectoryInfo>())
                    {
                        if (cancellationToken.IsCancellationRequested)
                            break;
                        items.Add(new TreeViewItem(dir, this, RootModel));
                    }
                    lock (ChildrenSyncObject)
                    {
                        Children.Clear();
                        foreach (TreeViewItem item in items)
                            Children.Add(item);
                    }
                }
                catch (Exception e) when (UIHelper.IsFtpError(e))
                {
                    lock (ChildrenSyncObject)
                        Children.Clear();
                    SynchronizationContext.Post(x => UIHelper.ShowError(e.Message), null);
                }
                if (!cancellationToken.IsCancellationRequested)
                {
                    Sort(cancellationToken);
                    RootModel.SetBusy(false);
                }
                IsExpanding = false;
            }
        }

        /// <summary>Moves the folder to the edited name in the same parent folder.</summary>
        public override bool RenameSave()
        {
            if (!IsRename)
                return false;
            if (_editName == _di.Name)
            {
                IsRename = false;
                return true;
            }
            if (string.IsNullOrWhiteSpace(_editName) || _editName.Contains('/') || _editName is "." or "..")
                return false;
            try
            {
                _di.MoveTo(_di.Parent.FullName + _editName);
            }
            catch (Exception e) when (UIHelper.IsFtpError(e))
            {
                return false;
            }
            IsRename = false;
            NotifyUI();
            Parent?.Sort(CancellationToken.None);
            if (IsExpanded)
                System.Threading.Tasks.Task.Run(() => Refresh(CancellationToken.None));
            return true;
        }

        public override ICommand IOnMouseLeftButtonUp => _iOnMouseLeftButtonUp ??= new UICommand<MouseButtonEventArgs>(p =>
        {
            if (IsSelected && !IsRename)
                RootModel.BaseModel.NavigateTo(Path);
        });

        public override ICommand IOnMouseMove => _iOnMouseMove ??= new UICommand<MouseEventArgs>(p =>
        {
            if (ID != ElementType.Directory || p?.Source is System.Windows.Controls.Primitives.TextBoxBase || !IsSelected || IsRename || p.LeftButton != MouseButtonState.Pressed)
                return;
            Vector delta = DragStartPoint - p.GetPosition(null);
            if (Math.Abs(delta.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(delta.Y) >= SystemParameters.MinimumVerticalDragDistance)
                DragDrop.DoDragDrop((DependencyObject)p.Source, RootModel.BaseModel.CreateDataObject(new[] { Path }), DragDropEffects.Copy | DragDropEffects.Move);
        });
    }
}
