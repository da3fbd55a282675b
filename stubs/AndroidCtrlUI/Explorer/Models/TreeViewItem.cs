/*
 * Stands in for the outside AndroidCtrlUI library. One node of a device's folder tree: a root ("/" or
 * "[Device]"), a folder (ADirectoryInfo) or a mount point (AMountPointInfo). Refresh reads the
 * node's sub-folders (or, for "[Device]", the mount points) through AndroidCtrl; a click navigates
 * the explorer there, a drag carries the folder's device path.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidCtrl.ADB.Device.IO;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.SoldeVik;
using Res = AndroidCtrlUI.Properties.Resources;

namespace AndroidCtrlUI.Explorer.Models
{
    public sealed class TreeViewItem : TreeViewItemBase<TreeViewItem, TreeView>
    {
        private string _editName;
        private bool _isRename;
        private ICommand _iOnMouseLeftButtonUp;
        private ICommand _iOnMouseMove;

        private readonly ADirectoryInfo _di;
        private readonly AMountPointInfo _mi;
        private readonly string _name;
        private readonly string _path;
        private readonly object syncReader = new();

        internal TreeViewItem(string name, string path, TreeView rootModel) : base(rootModel)
        {
            ID = ElementType.Root;
            _name = name;
            _path = path;
        }

        internal TreeViewItem(ADirectoryInfo directoryInfo, TreeViewItem parent, TreeView rootModel) : base(rootModel)
        {
            _di = directoryInfo;
            ID = Explorer.ToElementType(directoryInfo);
            Parent = parent;
        }

        internal TreeViewItem(AMountPointInfo mountPointInfo, TreeViewItem parent, TreeView rootModel) : base(rootModel)
        {
            _mi = mountPointInfo;
            ID = ElementType.Mount;
            Parent = parent;
        }

        /// <summary>Gets whether the node is a folder of the device's file system (anything but "[Device]").</summary>
        public bool IsFolder => _path != Explorer.DEVICE;

        /// <summary>Gets the AndroidCtrl object behind the node for the properties window.</summary>
        public object Info => _path == Explorer.DEVICE ? null
            : _path != null ? RootModel.BaseModel.Client.Device.IO.DirectoryInfo(_path)
            : (object)_di ?? _mi;

        public override IEnumerable<object> ContextMenu
        {
            get
            {
                yield return new MenuItem { Header = Res.GetString("general_refresh"), Command = RootModel.IRefresh };
                if (!IsFolder)
                    yield break;

                yield return new Separator();
                if (_di != null)
                {
                    yield return new MenuItem { Header = Res.GetString("general_cut"), Command = RootModel.ICut };
                    yield return new MenuItem { Header = Res.GetString("general_copy"), Command = RootModel.ICopy };
                }
                yield return new MenuItem { Header = Res.GetString("general_paste"), Command = RootModel.IPaste };
                if (_di != null)
                {
                    yield return new MenuItem { Header = Res.GetString("general_delete"), Command = RootModel.IDelete };
                    yield return new MenuItem { Header = Res.GetString("explorer_rename"), Command = IRename };
                    yield return new MenuItem { Header = Res.GetString("explorer_tar"), Command = RootModel.ITar };
                }
                yield return new Separator();
                yield return new MenuItem { Header = Res.GetString("explorer_new_folder_menu"), Command = RootModel.ICreate, CommandParameter = CreationMode.Directory };
                yield return new MenuItem { Header = Res.GetString("explorer_new_txt_menu"), Command = RootModel.ICreate, CommandParameter = CreationMode.TXT };
                yield return new Separator();
                yield return new MenuItem { Header = Res.GetString("explorer_properties"), Command = RootModel.IProperties };
            }
        }

        public override bool IsRename
        {
            get => _isRename;
            set
            {
                if (_di != null && _isRename != value)
                {
                    _editName = value ? Name : string.Empty;
                    _isRename = value;
                    OnPropertyChanged(nameof(IsRename));
                }
            }
        }

        public override string Name
        {
            get => IsRename ? _editName : _name ?? _di?.Name ?? _mi.RootDirectory;
            set
            {
                if (_editName != value)
                {
                    _editName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public override string Path => _path ?? _di?.FullName ?? UPath.AdjustDirectory(_mi.RootDirectory);

        public override void Refresh(CancellationToken cancellationToken)
        {
            lock (syncReader)
            {
                IsExpanding = true;
                RootModel.SetBusy(true);
                lock (ChildrenSyncObject)
                    Children.Clear();

                var children = new List<TreeViewItem>();
                if (_path == Explorer.DEVICE)
                {
                    foreach (AMountPointInfo mount in RootModel.BaseModel.Client.Device.IO.GetMountPoints())
                    {
                        if (cancellationToken.IsCancellationRequested) break;
                        children.Add(new TreeViewItem(mount, this, RootModel));
                    }
                }
                else
                {
                    foreach (ADirectoryInfo dir in RootModel.BaseModel.Client.Device.IO.DirectoryInfo(Path).GetDirectories(cancellationToken))
                        children.Add(new TreeViewItem(dir, this, RootModel));
                }

                lock (ChildrenSyncObject)
                {
                    foreach (TreeViewItem child in children)
                        Children.Add(child);
                }

                if (!cancellationToken.IsCancellationRequested)
                {
                    if (Children.Count > 0)
                        Sort(cancellationToken);
                    RootModel.SetBusy(false);
                }
                IsExpanding = false;
            }
        }

        public override bool RenameSave()
        {
            if (!IsRename)
                return false;
            if (_editName == _di.Name)
            {
                IsRename = false;
                return true;
            }
            if (string.IsNullOrEmpty(_editName) || _editName.Contains('/', StringComparison.Ordinal) || !_di.Rename(_editName))
                return false;

            IsRename = false;
            NotifyUI();
            Parent?.Sort(CancellationToken.None);
            return true;
        }

        public override ICommand IOnMouseLeftButtonUp => _iOnMouseLeftButtonUp ??= new UICommand<MouseButtonEventArgs>(_ =>
        {
            if (IsSelected && !IsRename)
                RootModel.BaseModel.NavigateTo(Path);
        });

        public override ICommand IOnMouseMove => _iOnMouseMove ??= new UICommand<MouseEventArgs>(p =>
        {
            if (p?.Source is System.Windows.Controls.Primitives.TextBoxBase || !IsSelected || IsRename || _di == null)
                return;

            Vector diff = DragStartPoint - p.GetPosition(null);
            if (p.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(diff.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) >= SystemParameters.MinimumVerticalDragDistance))
            {
                DragDrop.DoDragDrop((DependencyObject)p.Source, RootModel.BaseModel.CreateDataObject(new[] { Path }), DragDropEffects.Copy | DragDropEffects.Move);
            }
        });
    }
}
