/*
 * Stands in for the outside AndroidCtrlUI library. One entry of a device's file list: a file, folder
 * or link (AFileSystemInfo) or, at "[Device]", a mount point (AMountPointInfo). Renaming goes to the
 * device through AFileSystemInfo.Rename; dragging an entry carries the selected device paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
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
    public sealed class ListViewItem : ListViewItemBase<ListViewItem, ListView>
    {
        private string _editName;
        private bool _isRename;
        private ICommand _iOnMouseMove;

        private readonly AFileSystemInfo _fi;
        private readonly AMountPointInfo _mi;

        internal ListViewItem(AFileSystemInfo info, ListView rootModel) : base(rootModel)
        {
            _fi = info;
            ID = Explorer.ToElementType(info);
            SymPath = info.SymbolicPath;
        }

        internal ListViewItem(AMountPointInfo info, ListView rootModel) : base(rootModel)
        {
            _mi = info;
            ID = ElementType.Mount;
        }

        /// <summary>Gets the AndroidCtrl object behind the entry (ADirectoryInfo, AFileInfo or AMountPointInfo).</summary>
        public object Info => (object)_fi ?? _mi;

        /// <summary>Gets whether the entry is a tar archive that can be unpacked.</summary>
        public bool IsArchive => _fi is AFileInfo && Regex.IsMatch(_fi.Name, @"\.(tar(\.(bz2|gz|lz|xz))?|tgz)$", RegexOptions.IgnoreCase);

        public override IEnumerable<object> ContextMenu
        {
            get
            {
                bool fs = _fi != null;
                bool folder = ID is ElementType.Directory or ElementType.SymlinkDirectory or ElementType.SDCard or ElementType.Mount;

                yield return new MenuItem { Header = Res.GetString(folder ? "explorer_open" : "explorer_edit"), Command = RootModel.IOpen, CommandParameter = "open" };
                if (_fi is AFileInfo)
                    yield return new MenuItem { Header = Res.GetString("explorer_editwith"), Command = RootModel.IOpen, CommandParameter = "openas" };
                yield return new Separator();

                if (fs)
                {
                    yield return new MenuItem { Header = Res.GetString("general_cut"), Command = RootModel.ICut };
                    yield return new MenuItem { Header = Res.GetString("general_copy"), Command = RootModel.ICopy };
                }
                if (folder)
                    yield return new MenuItem { Header = Res.GetString("general_paste"), Command = RootModel.IPaste, CommandParameter = Path };
                if (fs)
                {
                    yield return new MenuItem { Header = Res.GetString("general_delete"), Command = RootModel.IDelete };
                    yield return new MenuItem { Header = Res.GetString("explorer_rename"), Command = IRename };
                    yield return new Separator();
                    yield return new MenuItem { Header = Res.GetString("explorer_tar"), Command = RootModel.ITar, CommandParameter = "tar" };
                }
                if (IsArchive)
                    yield return new MenuItem { Header = Res.GetString("explorer_untar"), Command = RootModel.ITar, CommandParameter = "untar" };

                yield return new Separator();
                yield return new MenuItem { Header = Res.GetString("explorer_properties"), Command = RootModel.IProperties, CommandParameter = this };
            }
        }

        public override bool IsRename
        {
            get => _isRename;
            set
            {
                if (_fi != null && _isRename != value)
                {
                    _editName = value ? Name : string.Empty;
                    _isRename = value;
                    OnPropertyChanged(nameof(IsRename));
                }
            }
        }

        public override string Name
        {
            get => IsRename ? _editName : _fi?.Name ?? _mi.RootDirectory;
            set
            {
                if (_editName != value)
                {
                    _editName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public override string Path => _fi?.FullName ?? UPath.AdjustDirectory(_mi.RootDirectory);

        public override DateTime CreationTime => _fi?.ChangeTime ?? default;

        public override DateTime LastAccessTime => _fi?.LastAccessTime ?? default;

        public override DateTime LastWriteTime => _fi?.LastWriteTime ?? default;

        /// <summary>Size of a file or mount point; -1 for folders (their size is read in the properties window).</summary>
        public override long Size => _mi?.TotalSize ?? (_fi is AFileInfo ? _fi.Size : -1);

        public override long SizeFree => _mi?.TotalFreeSpace ?? 0;

        public override int SizeUse => _mi?.Usage ?? 0;

        /// <summary>Type for SharedUI's FSTypeToString: "directory", "sdcard", "mount" or the file extension.</summary>
        public override string Type => ID switch
        {
            ElementType.Directory or ElementType.SymlinkDirectory => "directory",
            ElementType.SDCard => "sdcard",
            ElementType.Mount => "mount",
            _ => ((AFileInfo)_fi).Extension,
        };

        public override bool RenameSave()
        {
            if (!IsRename)
                return false;
            if (_editName == _fi.Name)
            {
                IsRename = false;
                return true;
            }
            if (string.IsNullOrEmpty(_editName) || _editName.Contains('/', StringComparison.Ordinal) || !_fi.Rename(_editName))
                return false;

            IsRename = false;
            NotifyUI();
            RootModel.Sort();
            return true;
        }

        public override ICommand IOnMouseMove => _iOnMouseMove ??= new UICommand<MouseEventArgs>(p =>
        {
            if (p?.Source is System.Windows.Controls.Primitives.TextBoxBase || !IsSelected || IsRename || _fi == null)
                return;

            Vector diff = DragStartPoint - p.GetPosition(null);
            if (p.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                DataObject data = RootModel.BaseModel.CreateDataObject(RootModel.SelectedItems.Where(i => i.ID != ElementType.Mount).Select(i => i.Path));
                DragDrop.DoDragDrop((DependencyObject)p.Source, data, DragDropEffects.Copy | DragDropEffects.Move);
            }
        });
    }
}
