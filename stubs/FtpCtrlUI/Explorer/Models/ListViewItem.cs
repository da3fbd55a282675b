/*
 * Stand-in for the outside FtpCtrlUI library: one folder or file of the FTP file list, backed by an
 * FDirectoryInfo or FFileInfo. FTP lists only the last write time, so all three times show it.
 * Renaming moves the item on the server; dragging carries the selected paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FtpCtrl.IO;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.SoldeVik;

namespace FtpCtrlUI.Explorer.Models
{
    public sealed class ListViewItem : ListViewItemBase<ListViewItem, ListView>
    {
        private string _editName;
        private bool _isRename;
        private ICommand _iOnMouseMove;

        internal ListViewItem(FFileSystemInfo info, ListView rootModel) : base(rootModel)
        {
            Info = info;
            ID = info is FDirectoryInfo ? ElementType.Directory : ElementType.File;
        }

        /// <summary>The remote folder or file.</summary>
        public FFileSystemInfo Info { get; }

        public override DateTime CreationTime => Info.LastWriteTime;

        public override DateTime LastAccessTime => Info.LastWriteTime;

        public override DateTime LastWriteTime => Info.LastWriteTime;

        public override long Size => (Info as FFileInfo)?.Length ?? 0;

        public override string Type => ID == ElementType.Directory ? nameof(ElementType.Directory) : System.IO.Path.GetExtension(Info.Name);

        public override string Path => Info.FullName;

        public override IEnumerable<object> ContextMenu
        {
            get
            {
                yield return new MenuItem { Header = UIHelper.GetString("general_open"), Command = RootModel.IOpen, CommandParameter = "open" };
                if (ID == ElementType.File)
                    yield return new MenuItem { Header = UIHelper.GetString("general_openas"), Command = RootModel.IOpen, CommandParameter = "openas" };
                yield return new Separator();
                yield return new MenuItem { Header = UIHelper.GetString("general_cut"), Command = RootModel.ICut };
                yield return new MenuItem { Header = UIHelper.GetString("general_copy"), Command = RootModel.ICopy };
                if (ID == ElementType.Directory)
                    yield return new MenuItem { Header = UIHelper.GetString("general_paste"), Command = RootModel.IPaste, CommandParameter = Path };
                yield return new Separator();
                yield return new MenuItem { Header = UIHelper.GetString("general_delete"), Command = RootModel.IDelete };
                yield return new MenuItem { Header = UIHelper.GetString("general_rename"), Command = IRename };
                yield return new Separator();
                yield return new MenuItem { Header = UIHelper.GetString("general_properties"), Command = RootModel.IProperties, CommandParameter = this };
            }
        }

        public override bool IsRename
        {
            get => _isRename;
            set
            {
                if (_isRename != value)
                {
                    _editName = value ? Name : string.Empty;
                    _isRename = value;
                    OnPropertyChanged(nameof(IsRename));
                }
            }
        }

        public override string Name
        {
            get => IsRename ? _editName : Info.Name;
            set
            {
                if (_editName != value)
                {
                    _editName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>Moves the item to the edited name in the same folder.</summary>
        public override bool RenameSave()
        {
            if (!IsRename)
                return false;
            if (_editName == Info.Name)
            {
                IsRename = false;
                return true;
            }
            if (string.IsNullOrWhiteSpace(_editName) || _editName.Contains('/') || _editName is "." or "..")
                return false;
            try
            {
                Info.MoveTo(Info.Parent.FullName + _editName);
            }
            catch (Exception e) when (UIHelper.IsFtpError(e))
            {
                return false;
            }
            IsRename = false;
            NotifyUI();
            RootModel.Sort();
            return true;
        }

        public override ICommand IOnMouseMove => _iOnMouseMove ??= new UICommand<MouseEventArgs>(p =>
        {
            if (p?.Source is System.Windows.Controls.Primitives.TextBoxBase || !IsSelected || IsRename || p.LeftButton != MouseButtonState.Pressed)
                return;
            Vector delta = DragStartPoint - p.GetPosition(null);
            if (Math.Abs(delta.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(delta.Y) >= SystemParameters.MinimumVerticalDragDistance)
                DragDrop.DoDragDrop((DependencyObject)p.Source, RootModel.BaseModel.CreateDataObject(RootModel.SelectedItems.Select(i => i.Path)), DragDropEffects.Copy | DragDropEffects.Move);
        });
    }
}
