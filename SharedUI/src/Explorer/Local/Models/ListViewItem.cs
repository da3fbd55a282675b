/*
 * Models one row of the local file list: a file, a .lnk shortcut, a directory or a drive. It wraps
 * whichever FileInfo, DirectoryInfo or DriveInfo its constructor received, and ID comes from the
 * constructor or, for files, from CheckLnk. Display properties read from that info object, and
 * CompareTo orders rows for RootModel.Sort with folder-like items ahead of files. Renaming runs in
 * three steps: IsRename copies the name into _editName, the Name setter edits only that copy, and
 * RenameSave applies it on disk or to the volume label. FSMRefresh and FSMRename let outside
 * change notifications re-read or replace the cached info object.
 */
using SharedUI.Explorer.Base;
using SharedUI.Internal;
using SharedUI.Tools;
using SharedUI.SoldeVik;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SharedUI.Explorer.Local.Models
{
	public sealed class ListViewItem : ListViewItemBase<ListViewItem, ListView>
	{
		#region Private Fields

		/// <summary>
		/// Edit buffer while IsRename is true; Name returns it in place of the file-system name,
		/// and RenameSave compares and applies it.
		/// </summary>
		string _editName;

		bool _isRename;
		/// <summary>
		/// Drive readiness, cached at construction and renewed only by FSMRefresh; it gates Name,
		/// Size, SizeFree, SizeUse and rename mode for drives.
		/// </summary>
		bool _isReady;

		/// <summary>
		/// Exactly one of _fi, _di and _mi is non-null, chosen by the constructor; the getters test
		/// them in the order _fi, _di, _mi.
		/// </summary>
		FileInfo _fi;
		DriveInfo _mi;
		DirectoryInfo _di;

		ICommand _iOnMouseMove;

		#endregion //Private Fields

		#region Public Constructors

		public ListViewItem(FileInfo fileInfo, ListView rootmodel)
			: base(rootmodel)
		{
			_fi = fileInfo ?? throw ExFactory.ArgumentNull(nameof(fileInfo), typeof(FileInfo));

			// CheckLnk sets ID for file rows: SymlinkDirectory or SymlinkFile when the .lnk points
			// to an existing folder or file, otherwise File; it also sets SymPath to the target or
			// null.
			CheckLnk(_fi);
		}

		public ListViewItem(DirectoryInfo directoryInfo, ListView rootmodel)
			: base(rootmodel)
		{
			ID = ElementType.Directory;
			_di = directoryInfo ?? throw ExFactory.ArgumentNull(nameof(directoryInfo), typeof(DirectoryInfo));
		}

		public ListViewItem(DriveInfo driveInfo, ListView rootmodel)
			: base(rootmodel)
		{
			ID = ElementType.Drive;
			_mi = driveInfo ?? throw ExFactory.ArgumentNull(nameof(driveInfo), typeof(DriveInfo));
			_isReady = _mi.IsReady;
		}

		#endregion //Public Constructors

		#region Public Override Properties

		public override IEnumerable<object> ContextMenu
		{
			get
			{
				// Counts the open entries so the separator after them appears only when at least
				// one was added; a Root row therefore gets just Open and a separator.
				var i = 0;
				int h = 16;
				int w = h;

				if (ID == ElementType.Directory || ID == ElementType.SymlinkDirectory || ID == ElementType.File || ID == ElementType.SymlinkFile || ID == ElementType.Drive || ID == ElementType.Root)
				{
					var mi = new MenuItem { Command = RootModel.IOpen, CommandParameter = "open" };
					mi.Header = Helper.GetString("explorer_contextitem_open");
					yield return mi;
					i++;
				}

				if (ID == ElementType.File || ID == ElementType.SymlinkFile)
				{
					var mi = new MenuItem { Command = RootModel.IOpen, CommandParameter = "openas" };
					mi.Header = Helper.GetString("explorer_contextitem_openas");
					yield return mi;
					i++;
				}

				if (i > 0) yield return new Separator();

				if (ID == ElementType.Directory || ID == ElementType.SymlinkDirectory || ID == ElementType.File || ID == ElementType.SymlinkFile)
				{
					var mi = new MenuItem { Command = RootModel.ICut };
					mi.Header = Helper.GetString("general_cut");
					mi.Icon = new Image { Height = h, Width = w, Source = Helper.GetImage("ui/cut.ico") };
					yield return mi;
				}

				if (ID == ElementType.Directory || ID == ElementType.SymlinkDirectory || ID == ElementType.File || ID == ElementType.SymlinkFile || ID == ElementType.Drive)
				{
					var mi = new MenuItem { Command = RootModel.ICopy };
					mi.Header = Helper.GetString("general_copy");
					mi.Icon = new Image { Height = h, Width = w, Source = Helper.GetImage("ui/copy.ico") };
					yield return mi;

					// Paste is given this row's own Path as its command parameter.
					mi = new MenuItem { Command = RootModel.IPaste, CommandParameter = Path };
					mi.Header = Helper.GetString("general_paste");
					mi.Icon = new Image { Height = h, Width = w, Source = Helper.GetImage("ui/paste.ico") };
					yield return mi;

					yield return new Separator();
				}

				if (ID != ElementType.Root)
				{
					// Listed but disabled, so the shortcut command cannot be run from this menu.
					var mi = new MenuItem { IsEnabled = false, Command = RootModel.ICreate, CommandParameter = CreationMode.Symlink };
					mi.Header = Helper.GetString("explorer_contextitem_createshortcut");
					yield return mi;
				}

				if (ID == ElementType.Directory || ID == ElementType.SymlinkDirectory || ID == ElementType.File || ID == ElementType.SymlinkFile)
				{
					var mi = new MenuItem { Command = RootModel.IDelete };
					mi.Header = Helper.GetString("general_delete");
					mi.Icon = new Image { Height = h, Width = w, Source = Helper.GetImage("ui/delete.ico") };
					yield return mi;
				}

				if (ID == ElementType.Directory || ID == ElementType.SymlinkDirectory || ID == ElementType.File || ID == ElementType.SymlinkFile || ID == ElementType.Drive)
				{
					var mi = new MenuItem { Command = IRename };
					mi.Header = Helper.GetString("explorer_contextitem_rename");
					mi.Icon = new Image { Height = h, Width = w, Source = Helper.GetImage("ui/rename.ico") };
					yield return mi;
				}

				if (ID != ElementType.Root)
				{
					yield return new Separator();

					var mi = new MenuItem { Command = RootModel.IProperties, CommandParameter = this };
					mi.Header = Helper.GetString("explorer_contextitem_properties");
					yield return mi;
				}
			}
		}

		public override bool IsRename
		{
			get => _isRename;
			set
			{
				// Root rows ignore the setter. An unready drive drops the request, so IsRename
				// stays false. _editName is filled before _isRename changes, so Name still returns
				// the real name at that moment, and leaving rename mode clears the buffer.
				if (ID == ElementType.File || ID == ElementType.SymlinkFile || ID == ElementType.Directory || ID == ElementType.SymlinkDirectory || ID == ElementType.Drive)
				{
					if (_isRename != value)
					{
						if (ID == ElementType.Drive && !_isReady) return;
						_editName = value ? Name : string.Empty;
						_isRename = value;
						OnPropertyChanged(nameof(IsRename));
					}
				}
			}
		}

		public override DateTime CreationTime
		{
			get
			{
				if (_fi != null) return _fi.CreationTime;
				if (_di != null) return _di.CreationTime;
				// Drives have no timestamp here and report the fixed date 1 January 1970.
				return new DateTime(1970, 1, 1);
			}
		}

		public string DriveName
		{
			get
			{
				if (_mi == null) return string.Empty;
				// Removes the backslash from the drive name and wraps it in brackets, so C:\
				// becomes (C:); non-drives give an empty string.
				return "(" + _mi.Name.Replace("\\", "", StringComparison.Ordinal) + ")";
			}
		}

		public override DateTime LastAccessTime
		{
			get
			{
				if (_fi != null) return _fi.LastAccessTime;
				if (_di != null) return _di.LastAccessTime;
				return new DateTime(1970, 1, 1);
			}
		}

		public override DateTime LastWriteTime
		{
			get
			{
				if (_fi != null) return _fi.LastWriteTime;
				if (_di != null) return _di.LastWriteTime;
				return new DateTime(1970, 1, 1);
			}
		}

		public override string Name
		{
			get
			{
				if (IsRename) return _editName;

				// Shortcuts are shown without their .lnk suffix, so Notes.lnk appears as Notes; an
				// unready drive shows an empty name.
				if (_fi != null) return ManageLnk(_fi.Name);
				if (_di != null) return _di.Name;
				if (_isReady) return _mi.VolumeLabel;
				return string.Empty;
			}
			set
			{
				// Only the edit buffer changes; nothing touches the disk until RenameSave runs.
				if (_editName != value)
				{
					_editName = value;
					OnPropertyChanged(nameof(Name));
				}
			}
		}

		public override string Path
		{
			get
			{
				if (_fi != null) return _fi.FullName;
				if (_di != null) return _di.FullName;
				if (_mi != null) return _mi.RootDirectory.FullName;
				return string.Empty;
			}
		}

		public override long Size
		{
			get
			{
				// A missing file, a directory or an unready drive reports -1, and a ready drive
				// reports its total capacity.
				if (_fi != null && _fi.Exists) return _fi.Length;
				if (_isReady) return _mi.TotalSize;
				return -1;
			}
		}

		public override string Type
		{
			get
			{
				// Returns a file's extension without the dot, so .txt gives txt. A file with no
				// extension falls through and returns an empty string. Directories give Directory,
				// and drives give their DriveType name.
				if (!string.IsNullOrEmpty(_fi?.Extension ?? string.Empty))
				{
					var s = _fi.Extension;
					return s.Substring(1, s.Length - 1);
				}
				if (_di != null) return ElementType.Directory.ToString();
				if (_mi != null) return _mi.DriveType.ToString();
				return string.Empty;
			}
		}

		public override long SizeFree
		{
			get
			{
				if (!_isReady) return 0;
				return _mi.AvailableFreeSpace;
			}
		}

		public override int SizeUse
		{
			get
			{
				if (!_isReady) return 0;
				// Integer percentage of used space, divided by one hundredth of the total: with
				// 1000 bytes total and 250 free, 750 / 10 gives 75.
				return (int)((_mi.TotalSize - _mi.TotalFreeSpace) / (_mi.TotalSize / 100));
			}
		}

		public override bool RenameSave()
		{
			if (IsRename)
			{
				var edit = false;

				// An unchanged name counts as a successful save that only leaves rename mode.
				// SymlinkDirectory is checked through _fi, because every shortcut row is built
				// from a FileInfo.
				if (ID == ElementType.File || ID == ElementType.SymlinkFile || ID == ElementType.SymlinkDirectory)
					edit = ManageLnk(_fi.Name) == _editName;
				else if (ID == ElementType.Directory)
					edit = _di.Name == _editName;
				else if (ID == ElementType.Drive)
					edit = _mi.VolumeLabel == _editName;

				if (edit)
				{
					IsRename = false;
					return true;
				}

				// Empty names and names containing any of \ / : * " ? < > are rejected, so false
				// is returned and rename mode stays on.
				if (!string.IsNullOrEmpty(_editName) && !Regex.IsMatch(_editName, @"(\\|\/|\:|\*|\""|\?|\<|\>)", RegexOptions.Singleline))
				{
					try
					{
						if (ID == ElementType.File || ID == ElementType.SymlinkFile || ID == ElementType.SymlinkDirectory)
						{
							if (_fi.Exists)
							{
								// ManageLnk adds .lnk back for shortcuts, so editing Notes to
								// Notes2 targets Notes2.lnk in the same folder. An existing target
								// stops the move.
								var info = new FileInfo(System.IO.Path.Combine(_fi.DirectoryName, ManageLnk(_editName, false)));
								if (!info.Exists)
								{
									_fi.MoveTo(info.FullName);
									// Refresh re-reads the file system, because the new FileInfo
									// may still hold the Exists value read before the move.
									info.Refresh();

									if (info.Exists)
									{
										_fi = info;
										IsRename = false;
										NotifyUI();
										// The new name may change this row's position, so the list
										// is re-sorted.
										RootModel.Sort();
										return true;
									}
								}
							}
						}
						else if (ID == ElementType.Directory)
						{
							if (_di.Exists)
							{
								// The renamed folder keeps the same parent as the old one.
								var info = new DirectoryInfo(System.IO.Path.Combine(_di.Parent.FullName, _editName));
								if (!info.Exists)
								{
									_di.MoveTo(info.FullName);
									info.Refresh();

									if (info.Exists)
									{
										_di = info;
										IsRename = false;
										NotifyUI();
										RootModel.Sort();
										return true;
									}
								}
							}
						}
						else if (ID == ElementType.Drive)
						{
							// Reads the label back to confirm the volume accepted it; if it did
							// not, execution falls through to return false.
							_mi.VolumeLabel = _editName;
							if (_mi.VolumeLabel == _editName)
							{
								IsRename = false;
								NotifyUI();
								return true;
							}
						}
					}
					catch (ArgumentException) { }
					catch (DirectoryNotFoundException) { }
					catch (FileNotFoundException) { }
					catch (IOException) { }
					catch (UnauthorizedAccessException) { }
				}
			}
			// Reached when not renaming, or on a rejected name, an existing target, an unconfirmed
			// label or a caught exception.
			return false;
		}
		#endregion //Public Override Properties

		#region Public Override Commands

		public override ICommand IOnMouseMove => _iOnMouseMove ?? (_iOnMouseMove = new UICommand<MouseEventArgs>(p =>
		{
			// No drag starts from a text box such as the rename editor, from an unselected row, or
			// during rename.
			if (p?.Source is System.Windows.Controls.Primitives.TextBoxBase || !IsSelected || IsRename) return;

			var diff = DragStartPoint - p.GetPosition(null);

			if (p.LeftButton == MouseButtonState.Pressed)
			{
				// A drag starts only when the pointer has moved past the system drag threshold
				// from DragStartPoint on either axis.
				if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
				{
					var dataObject = new DataObject();

					dataObject.SetData(DataFormats.Text, "local");
					// FileDrop carries the paths of all selected rows, not only this one, next to
					// the text marker "local".
					dataObject.SetData(DataFormats.FileDrop, RootModel.SelectedItems.Select(e => e.Path).ToArray());

					DragDrop.DoDragDrop(
					   (DependencyObject)p.Source,
					   dataObject,
					   DragDropEffects.Copy | DragDropEffects.Move);
				}
			}
		}));

		#endregion //Public Override Commands

		#region Private Methods

		bool CheckLnk(FileInfo linkInfo)
		{
			// Only a .lnk whose target exists as a folder or a file becomes a symlink row; an
			// unresolvable shortcut falls through to a plain File.
			if (linkInfo?.Extension.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) == true)
			{
				using (var sl = new ShellLink(linkInfo.FullName))
				{
					if (!string.IsNullOrEmpty(sl.Path))
					{
						if (Directory.Exists(sl.Path))
						{
							SymPath = sl.Path;
							ID = ElementType.SymlinkDirectory;
							return true;
						}
						else if (File.Exists(sl.Path))
						{
							SymPath = sl.Path;
							ID = ElementType.SymlinkFile;
							return true;
						}
					}
				}
			}

			ID = ElementType.File;
			SymPath = null;
			return false;
		}

		string ManageLnk(string name, bool remove = true)
		{
			if (ID == ElementType.SymlinkDirectory || ID == ElementType.SymlinkFile)
			{
				if (!remove) return name + ".lnk";
				// Drops the last four characters, which are the .lnk that CheckLnk required. With
				// remove false it appends .lnk instead, and other types pass the name through
				// unchanged.
				return name[0..^4];
			}
			return name;
		}

		protected override void NotifyUI()
		{
			base.NotifyUI();
			OnPropertyChanged(nameof(DriveName));
		}

		public override int CompareTo(ListViewItem item)
		{
			if (item == null)
				return 1;

			// Folder-like items (root, directory, drive, folder shortcut) come before files and
			// file shortcuts whatever SortType is; only pairs on the same side reach the switch.
			if (ID == ElementType.Root || ID == ElementType.Directory || ID == ElementType.Drive || ID == ElementType.SymlinkDirectory)
				if (item.ID == ElementType.File || item.ID == ElementType.SymlinkFile)
					return -1;

			if (item.ID == ElementType.Root || item.ID == ElementType.Directory || item.ID == ElementType.Drive || item.ID == ElementType.SymlinkDirectory)
				if (ID == ElementType.File || ID == ElementType.SymlinkFile)
					return 1;

			// A DriveNotFoundException while reading drive data makes this item sort first.
			try
			{
				int result;

				switch (RootModel.SortType)
				{
					case SortType.Date:
						result = CreationTime.CompareTo(item.CreationTime);
						break;
					case SortType.Name:
						// If either side is a drive, both are compared by DriveName, so (C:)
						// precedes (D:); otherwise uppercased names are compared ordinally, which
						// ignores case.
						result = (ID == ElementType.Drive || item.ID == ElementType.Drive)
							? string.CompareOrdinal(DriveName.ToUpperInvariant(), item.DriveName.ToUpperInvariant())
							: string.CompareOrdinal(Name.ToUpperInvariant(), item.Name.ToUpperInvariant());
						break;
					case SortType.Size:
						result = Size.CompareTo(item.Size);
						break;
					case SortType.SizeFree:
						result = SizeFree.CompareTo(item.SizeFree);
						break;
					case SortType.SizeUse:
						result = SizeUse.CompareTo(item.SizeUse);
						break;
					case SortType.Type:
						result = string.CompareOrdinal(Type, item.Type);
						break;
					default:
						// An unknown sort type treats every pair as equal.
						result = 0;
						break;
				}
				return result;
			}
			catch (DriveNotFoundException) { return -1; }
		}

		public override bool Equals(ListViewItem item)
		{
			if (item == null) return false;
			try
			{
				// Besides base equality, both items must have the same DriveName, which is empty
				// for every non-drive.
				return base.Equals(item) && DriveName == item.DriveName;
			}
			catch (DriveNotFoundException) { return false; }
		}

		public override int GetHashCode()
		{
			try
			{
				// Mixes DriveName into the base hash, in line with Equals.
				return base.GetHashCode() * 263 + (DriveName?.GetHashCode(StringComparison.Ordinal) ?? 0);
			}
			catch (DriveNotFoundException) { return -1; }
		}

		#endregion //Private Methods

		#region Internal Methods

		internal void FSMRefresh()
		{
			if (_fi != null)
			{
				_fi.Refresh();
				// Re-resolves the shortcut, so ID and SymPath follow a changed or vanished target.
				CheckLnk(_fi);
			}
			else if (_di != null)
			{
				_di.Refresh();
			}
			else if (_mi != null)
			{
				// Rebuilds the DriveInfo from its name so readiness and label are read afresh, and
				// the readiness cache follows it.
				_mi = new DriveInfo(_mi.Name);
				_isReady = _mi.IsReady;
			}
			NotifyUI();
		}

		internal void FSMRename(string newPath)
		{
			// Drive rows and unchanged paths are ignored. For files, CheckLnk re-classifies the
			// new path, so a rename to or from .lnk changes ID.
			if (_fi != null && _fi.FullName != newPath)
			{
				_fi = new FileInfo(newPath);
				CheckLnk(_fi);
				NotifyUI();
				RootModel.Sort();
			}
			else if (_di != null && _di.FullName != newPath)
			{
				_di = new DirectoryInfo(newPath);
				NotifyUI();
				RootModel.Sort();
			}
		}

		#endregion //Internal Methods
	}
}
