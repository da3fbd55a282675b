/*
 * Represents one node of the browser's folder tree: the root, a drive, a directory, or a .lnk file
 * whose target is an existing directory. The constructor used fixes ID and decides which one of
 * _fi, _di or _mi is set. Refresh fills Children from the file system, turning drives,
 * subdirectories and directory shortcuts into new items parented to this one. Renaming works in
 * three steps: IsRename copies the current name into _editName, Name edits that copy, and
 * RenameSave applies it to the disk or to the volume label. FSMRefresh and FSMRename let outside
 * change notifications update the cached info objects, and the mouse commands navigate on click or
 * start a drag of Path.
 */
using SharedUI.Explorer.Base;
using SharedUI.Internal;
using SharedUI.Tools;
using SharedUI.SoldeVik;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;

namespace SharedUI.Explorer.Local.Models;

public sealed class TreeViewItem : TreeViewItemBase<TreeViewItem, TreeView>
{
    // Properties
    private string            _editName;
    /// <summary>
    /// True while the item is in rename mode; Name then returns _editName instead of the name taken
    /// from the file system.
    /// </summary>
    private bool              _isRename;
    /// <summary>
    /// Drive readiness as read at construction or by FSMRefresh; an unready drive shows an empty
    /// name and refuses rename mode.
    /// </summary>
    private bool              _isReady;
    /// <summary>
    /// Exactly one of _fi, _di and _mi is set, matching ID, except on the root, which uses _name
    /// and _path instead.
    /// </summary>
    private FileInfo          _fi;
    private DriveInfo         _mi;
    private DirectoryInfo     _di;
    private readonly string   _name;
    private readonly string   _path;
    private ICommand          _iOnMouseLeftButtonUp;
    private ICommand          _iOnMouseMove;
    /// <summary>
    /// Serializes Refresh so two reloads of the same item cannot interleave their Clear and Add
    /// steps.
    /// </summary>
    private readonly object   syncReader = new();

    /// <summary>
    /// Shortcut constructor: CheckLnk both checks the file and stores its target in SymPath, which
    /// Refresh and navigation later use; a file that is not a .lnk to an existing directory throws.
    /// </summary>
    public TreeViewItem(FileInfo    fileInfo,   TreeViewItem parent, TreeView rootmodel) : base(rootmodel)
    {
        ID     = ElementType.SymlinkDirectory;
        Parent = parent;
        _fi    = fileInfo ?? throw ExFactory.ArgumentNull(nameof(fileInfo), typeof(FileInfo));
        if (!CheckLnk(_fi))
            throw ExFactory.Argument(nameof(fileInfo), $"The provided {typeof(FileInfo)} is no directory shell-link.");
    }

    public TreeViewItem(DirectoryInfo directoryInfo, TreeViewItem parent, TreeView rootmodel) : base(rootmodel)
    {
        ID     = ElementType.Directory;
        Parent = parent;
        _di    = directoryInfo ?? throw ExFactory.ArgumentNull(nameof(directoryInfo), typeof(DirectoryInfo));
    }

    public TreeViewItem(DriveInfo driveInfo, TreeViewItem parent, TreeView rootmodel) : base(rootmodel)
    {
        ID       = ElementType.Drive;
        Parent   = parent;
        _mi      = driveInfo ?? throw ExFactory.ArgumentNull(nameof(driveInfo), typeof(DriveInfo));
        // Cached once here; later readiness checks use this value until FSMRefresh renews it.
        _isReady = _mi.IsReady;
    }

    internal TreeViewItem(string name, string path, TreeView rootmodel) : base(rootmodel)
    {
        ID   = ElementType.Root;
        _name = name;
        _path = path;
        // Only the root named "Computer" starts selected and expanded; its Refresh is the one that
        // lists the drives.
        if (_name == "Computer")
        {
            IsSelected = true;
            IsExpanded = true;
        }
    }

    // ContextMenu
    public override IEnumerable<object> ContextMenu
    {
        // Builds new menu entries each time the property is enumerated. The root only gets
        // Refresh, drives get every entry except Cut and Delete, and directories and shortcuts get
        // all entries.
        get
        {
            const int height = 16;
            const int width  = 16;

            // Refresh
            if (ID is ElementType.Directory or ElementType.SymlinkDirectory or ElementType.Root or ElementType.Drive)
            {
                yield return new MenuItem
                {
                    Header  = Helper.GetString("general_refresh"),
                    Command = RootModel.IRefresh,
                    Icon    = new Image { Height = height, Width = width, Source = Helper.GetImage("ui/refresh.ico") }
                };
                yield return new Separator();
            }

            // Cut
            if (ID is ElementType.Directory or ElementType.SymlinkDirectory)
            {
                yield return new MenuItem
                {
                    Header  = Helper.GetString("general_cut"),
                    Command = RootModel.ICut,
                    Icon    = new Image { Height = height, Width = width, Source = Helper.GetImage("ui/cut.ico") }
                };
            }

            // Copy, Paste
            if (ID is ElementType.Directory or ElementType.SymlinkDirectory or ElementType.Drive)
            {
                yield return new MenuItem
                {
                    Header  = Helper.GetString("general_copy"),
                    Command = RootModel.ICopy,
                    Icon    = new Image { Height = height, Width = width, Source = Helper.GetImage("ui/copy.ico") }
                };
                yield return new MenuItem
                {
                    Header  = Helper.GetString("general_paste"),
                    Command = RootModel.IPaste,
                    Icon    = new Image { Height = height, Width = width, Source = Helper.GetImage("ui/paste.ico") }
                };
                yield return new Separator();
            }

            // Shortcut
            if (ID != ElementType.Root)
            {
                // Shown disabled and without a command.
                yield return new MenuItem
                {
                    Header    = Helper.GetString("explorer_contextitem_createshortcut"),
                    IsEnabled = false,
                };
            }

            // Delete
            if (ID is ElementType.Directory or ElementType.SymlinkDirectory)
            {
                yield return new MenuItem
                {
                    Header  = Helper.GetString("general_delete"),
                    Command = RootModel.IDelete,
                    Icon    = new Image { Height = height, Width = width, Source = Helper.GetImage("ui/delete.ico") }
                };
            }

            // Rename
            if (ID is ElementType.Directory or ElementType.SymlinkDirectory or ElementType.Drive)
            {
                yield return new MenuItem
                {
                    Header = Helper.GetString("explorer_contextitem_rename"),
                    Command = IRename,
                    Icon = new Image { Height = height, Width = width, Source = Helper.GetImage("ui/rename.ico") }
                };
            }

            // New
            if (ID is ElementType.Directory or ElementType.SymlinkDirectory or ElementType.Drive)
            {
                yield return new Separator();

                yield return new MenuItem
                {
                    Header = Helper.GetString("explorer_contextitem_new"),
                    Items =
                    {
                        new MenuItem
                        {
                            // Both entries use RootModel.ICreate and differ only in
                            // CommandParameter; the shortcut entry is disabled.
                            Header = Helper.GetString("explorer_contextitem_new_sub_folder"),
                            Command = RootModel.ICreate,
                            CommandParameter = CreationMode.Directory,
                            Icon = new Image { Height = height, Width = width, Source = Helper.GetImage("ui/folderup.ico") }
                        },
                        new MenuItem
                        {
                            Header = Helper.GetString("explorer_contextitem_new_sub_shortcut"),
                            IsEnabled = false,
                            Command = RootModel.ICreate,
                            CommandParameter = CreationMode.Symlink,
                            Icon = new Image { Height = height, Width = width, Source = Helper.GetImage("ui/folderup.ico") }
                        }
                    }
                };
            }

            // Properties
            if (ID != ElementType.Root)
            {
                yield return new Separator();

                yield return new MenuItem
                {
                    Header = Helper.GetString("explorer_contextitem_properties"),
                    Command = RootModel.IProperties
                };
            }
        }
    }

    // IsRename
    public override bool IsRename
    {
        get => _isRename;
        set
        {
            // Root items ignore the setter, so rename mode is never entered on them.
            if (ID == ElementType.Directory || ID == ElementType.SymlinkDirectory || ID == ElementType.Drive)
            {
                if (_isRename != value)
                {
                    // An unready drive has no label to edit, so the request is dropped and
                    // IsRename stays false.
                    if (ID == ElementType.Drive && !_isReady) return;

                    // _editName is filled before _isRename turns true, so Name still returns the
                    // real name at this point; leaving rename mode clears the edit buffer.
                    _editName  = value ? Name : string.Empty;
                    _isRename  = value;
                    OnPropertyChanged(nameof(IsRename));
                }
            }
        }
    }

    // DriveName
    public string DriveName => _mi == null ? string.Empty : $"({_mi.Name.Replace(@"\", "", StringComparison.Ordinal)})";

    // Name
    public override string Name
    {
        // Priority order is the edit buffer during rename, then the root's own name, the shortcut
        // file name without ".lnk", the directory name, and finally the volume label of a ready
        // drive; for example "Docs.lnk" shows as "Docs".
        get => IsRename ? _editName : ID == ElementType.Root ? _name : _fi != null ? ManageLnk(_fi.Name, true) : _di != null ? _di.Name : _isReady ? _mi.VolumeLabel : string.Empty;
        set
        {
            // The setter only changes the edit buffer, so typing never touches the disk until
            // RenameSave runs.
            if (_editName != value)
            {
                _editName = value;
                OnPropertyChanged(nameof(Name));
            }
        }
    }

    // Path
    public override string Path => ID == ElementType.Root ? _path : _fi != null ? _fi.FullName : _di != null ? _di.FullName : _mi != null ? _mi.RootDirectory.FullName : string.Empty;

    // Refresh
    public override void Refresh(CancellationToken cancellationToken)
    {
        // Children are cleared first, so each reload rebuilds the whole list, and every change to
        // Children happens under ChildrenSyncObject.
        lock (syncReader)
        {
            IsExpanding = true;
            RootModel.SetBusy(true);
            lock (ChildrenSyncObject)
                Children.Clear();

            if (ID == ElementType.Root)
            {
                // Only the root whose Path is "Computer" lists drives; any other root is left
                // without children.
                if (Path == "Computer")
                    foreach (var driveInfo in DriveInfo.GetDrives())
                    {
                        if (cancellationToken.IsCancellationRequested) break;

                        var item = new TreeViewItem(driveInfo, this, RootModel);
                        lock (ChildrenSyncObject)
                            Children.Add(item);
                    }
            }
            else if (ID is ElementType.Directory or ElementType.SymlinkDirectory or ElementType.Drive)
            {
                try
                {
                    DirectoryInfo directoryInfo;
                    // Shortcut items list the contents of their target folder, not of the folder
                    // that holds the .lnk.
                    if (ID is ElementType.Directory or ElementType.Drive)
                        directoryInfo = new DirectoryInfo(Path);
                    else
                        // ReSharper disable once AssignNullToNotNullAttribute
                        directoryInfo = new DirectoryInfo(SymPath);

                    foreach (var dInfo in directoryInfo.GetDirectories())
                    {
                        if (cancellationToken.IsCancellationRequested) break;

                        var item = new TreeViewItem(dInfo, this, RootModel);
                        lock (ChildrenSyncObject)
                            Children.Add(item);
                    }
                    // Runs after all subdirectories are added; plain files are skipped, and only
                    // .lnk files whose target is an existing directory become child items.
                    foreach (var file in directoryInfo.GetFiles())
                    {
                        if (cancellationToken.IsCancellationRequested) break;

                        if (file?.Extension.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) == true)
                        {
                            using var link = new ShellLink(file.FullName);
                            if (!string.IsNullOrEmpty(link.Path) && Directory.Exists(link.Path))
                            {
                                var item = new TreeViewItem(file, this, RootModel);
                                lock (ChildrenSyncObject)
                                    Children.Add(item);
                            }
                        }
                    }
                }
                catch (UnauthorizedAccessException unauthorizedAccessException)
                {
                    // On an access error, the children added so far are kept and the message is
                    // shown to the user.
                    MessageBox.Show(unauthorizedAccessException.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (IOException ioException)
                {
                    MessageBox.Show(ioException.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // When cancelled, both the sort and the clearing of the busy flag are skipped, while
            // IsExpanding is still reset below.
            if (!cancellationToken.IsCancellationRequested)
            {
                if (Children.Count > 0)
                    Sort(cancellationToken);

                RootModel.SetBusy(false);
            }

            IsExpanding = false;
        }
    }

    // RenameSave
    public override bool RenameSave()
    {
        if (IsRename)
        {
            // An unchanged name counts as a successful save that only leaves rename mode.
            var isdryrun = ID switch
            {
                ElementType.Directory        => _di.Name == _editName,
                ElementType.SymlinkDirectory => ManageLnk(_fi.Name, true) == _editName,
                ElementType.Drive            => _mi.VolumeLabel == _editName,
                _                            => false
            };

            if (isdryrun)
            {
                IsRename = false;
                return true;
            }

            // Empty names and names containing any of \ / : * " ? < > are rejected; the method
            // then returns false and rename mode stays on.
            if (!string.IsNullOrEmpty(_editName) && !Regex.IsMatch(_editName, @"(\\|\/|\:|\*|\""|\?|\<|\>)", RegexOptions.Singleline))
                try
                {
                    if (ID == ElementType.Directory)
                    {
                        if (_di.Exists)
                        {
                            // The new directory sits beside the old one; if a directory with that
                            // name already exists, nothing is moved and false is returned.
                            var di = new DirectoryInfo(System.IO.Path.Combine(_di.Parent.FullName, _editName));
                            if (!di.Exists)
                            {
                                _di.MoveTo(di.FullName);
                                // Refresh re-reads the file system, because the cached Exists
                                // value would still reflect the time the object was created.
                                di.Refresh();
                                if (di.Exists)
                                {
                                    _di      = di;
                                    IsRename = false;
                                    NotifyUI();
                                    Parent?.Sort();
                                    // Children hold paths under the old name, so they are reloaded
                                    // when the node is expanded or already has a first child.
                                    if (IsExpanded || Children.Count > 0 && Children[0] != null)
                                        Refresh();

                                    return true;
                                }
                            }
                        }
                    }
                    else if (ID == ElementType.SymlinkDirectory)
                    {
                        // The edited text has no extension, so ManageLnk appends ".lnk" before the
                        // target is built; for example "Docs2" becomes "Docs2.lnk" in the same
                        // folder.
                        if (_fi.Exists)
                        {
                            // ReSharper disable once AssignNullToNotNullAttribute
                            var fi = new FileInfo(System.IO.Path.Combine(_fi.DirectoryName, ManageLnk(_editName, false)));
                            if (!fi.Exists)
                            {
                                _fi.MoveTo(fi.FullName);
                                fi.Refresh();   
                                if (fi.Exists)
                                {
                                    _fi      = fi;
                                    IsRename = false;
                                    NotifyUI();
                                    Parent?.Sort();
                                    if (IsExpanded || Children.Count > 0 && Children[0] != null)
                                        Refresh();

                                    return true;
                                }
                            }
                        }
                    }
                    else if (ID == ElementType.Drive)
                    {
                        // Reads the label back to confirm the volume took it; otherwise the method
                        // falls through and returns false.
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
        // Reached when not renaming, on a rejected name, an existing target, an unconfirmed change
        // or any caught exception; rename mode is left as it was.
        return false;
    }

    // OnMouseLeftButtonUp
    public override ICommand IOnMouseLeftButtonUp => _iOnMouseLeftButtonUp ??= new UICommand<MouseButtonEventArgs>(_ =>
    {
        // Navigation needs the item to be already selected and not being edited; shortcuts
        // navigate to their target, not to the .lnk file.
        if (IsSelected && !IsRename)
        {
            if (ID == ElementType.Directory || ID == ElementType.Drive || ID == ElementType.Root)
                RootModel.BaseModel.NavigateTo(Path);
            else if (ID == ElementType.SymlinkDirectory)
                RootModel.BaseModel.NavigateTo(SymPath);
        }
    });

    // OnMouseMove
    public override ICommand IOnMouseMove => _iOnMouseMove ??= new UICommand<MouseEventArgs>(p =>
    {
        // Mouse moves inside a text box, such as the rename editor, never start a drag.
        if (p?.Source is System.Windows.Controls.Primitives.TextBoxBase || !IsSelected || IsRename)  return;

        var dragDelta = DragStartPoint - p.GetPosition(null);
        if (p.LeftButton == MouseButtonState.Pressed)
            if (Math.Abs(dragDelta.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(dragDelta.Y) >= SystemParameters.MinimumVerticalDragDistance)
            {
                var dataObject = new DataObject();
                // Tags the data with the text "local" next to FileDrop, which carries Path; for a
                // shortcut, Path is the .lnk file itself.
                dataObject.SetData(DataFormats.Text, "local");
                dataObject.SetData(DataFormats.FileDrop, new[] { Path });
                DragDrop.DoDragDrop((DependencyObject)p.Source, dataObject, DragDropEffects.Copy | DragDropEffects.Move);
            }
    });

    // CheckLnk
    private bool CheckLnk(FileInfo linkInfo)
    {
        // Sets SymPath as a side effect: to the target on success, to null otherwise.
        if (linkInfo?.Extension.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) == true)
        {
            using var link = new ShellLink(linkInfo.FullName);
            if (!string.IsNullOrEmpty(link.Path) && Directory.Exists(link.Path))
            {
                SymPath = link.Path;
                return true;
            }
        }
        SymPath = null;
        return false;
    }

    // ManageLnk
    private string ManageLnk(string name, bool remove)
    {
        if (ID == ElementType.SymlinkDirectory)
        {
            if (!remove)
                return $"{name}.lnk";

            // Strips the last four characters, which for a shortcut item are the ".lnk" that
            // CheckLnk required; "Docs.lnk" gives "Docs".
            return name[..^4];
        }
        return name;
    }

    protected override void NotifyUI()
    {
        base.NotifyUI();
        // Adds DriveName to what the base notifies, so the drive letter display updates too.
        OnPropertyChanged(nameof(DriveName));
    }

    // CompareTo
    public override int CompareTo(TreeViewItem item)
    {
        // Any item sorts after null.
        if (item == null) return 1;
        try
        {
            // If either side is a drive, both are compared by DriveName, so "(C:)" comes before
            // "(D:)". Other items compare their uppercased names ordinally, which ignores case.
            return ID != ElementType.Drive && item.ID != ElementType.Drive
                ? string.CompareOrdinal(Name.ToUpperInvariant(), item.Name.ToUpperInvariant())
                : string.CompareOrdinal(DriveName, item.DriveName);
        }
        catch (DriveNotFoundException)
        {
            // A failed drive lookup places this item first.
            return -1;
        }
    }

    // Equals
    public override bool Equals(TreeViewItem item)
    {
        if (item is null) return false;
        try
        {
            // Besides base equality, both items must have the same DriveName.
            return base.Equals(item) && DriveName == item.DriveName;
        }
        catch (DriveNotFoundException)
        {
            return false;
        }
    }

    // GetHashCode
    public override int GetHashCode()
    {
        try
        {
            // Mixes DriveName into the base hash, in line with Equals.
            var hashcode = base.GetHashCode() * 263;
            // If DriveName were null, the nullable sum would become null and GetValueOrDefault
            // would give 0.
            hashcode = (hashcode + DriveName?.GetHashCode(StringComparison.Ordinal)).GetValueOrDefault();
            return hashcode;
        }
        catch (DriveNotFoundException)
        {
            return -1;
        }
    }

    // FSM Refresh
    internal void FSMRefresh()
    {
        // Re-reads the cached info in place rather than rebuilding the item, then notifies the UI.
        if (ID == ElementType.Root)
        {
            if (Path == "Computer")
                IsExpanded = true;
        }
        else if (_fi != null)
        {
            _fi.Refresh();
            // Re-resolves the shortcut so SymPath follows a changed target.
            CheckLnk(_fi);
        }
        else if (_di != null)
            _di.Refresh();
        else if (_mi != null)
        {
            // ReSharper disable once PossibleNullReferenceException
            _mi = new DriveInfo(_mi.Name);
            // The DriveInfo is rebuilt from the drive name so readiness and label are read afresh,
            // and the readiness cache follows it.
            _isReady = _mi.IsReady;
        }
        NotifyUI();
    }

    // FSM Rename
    internal void FSMRename(string newPath)
    {
        // Only the info field that is set gets replaced; the root and drives ignore this call, and
        // an unchanged path does nothing.
        if (_fi != null && _fi.FullName != newPath)
        {
            var fi = new FileInfo(newPath);
            var symPath = SymPath;
            // A renamed file is adopted only if it is still a .lnk to an existing directory.
            if (!CheckLnk(fi))
                SymPath = symPath;
            else
            {
                _fi = fi;
                NotifyUI();
                // ReSharper disable once PossibleNullReferenceException
                Parent?.Sort();
                if (IsExpanded || Children.Count > 0 && Children[0] != null)
                    Refresh();
            }
        }
        else if (_di != null && _di.FullName != newPath)
        {
            // After the change, the parent re-sorts and already loaded children are rebuilt under
            // the new path.
            _di = new DirectoryInfo(newPath);
            NotifyUI();
            // ReSharper disable once PossibleNullReferenceException
            Parent?.Sort();
            if (IsExpanded || Children.Count > 0 && Children[0] != null)
                Refresh();
        }
    }
}
