/*
 * Backs a local file-system explorer: it keeps the address bar, tree view, list view and info bar
 * on one current path, which is either an existing directory or the pseudo-path "Computer", shown
 * as a drive list. NavigateTo is the single entry point; the address bar calls it back, and
 * NavigateToParent climbs to a root and then to "Computer". For each real directory entered, a
 * FileSystemWatcher on that folder reports changes on worker threads. The handlers look up the
 * matching tree and list items under one lock and apply the edits on the UI thread through
 * SynchronizationContext.Send. Dropped file data goes to the first matching registered
 * CopyHandler, or else to a shell copy or move.
 */
using SharedUI.Explorer.Base;
using SharedUI.Explorer.Local.Models;
using SharedUI.Internal;
using SharedUI.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using DRAWING = System.Drawing;

namespace SharedUI.Explorer.Local
{
    /// <summary>
    /// Represents an explorer model.
    /// </summary>
    public sealed class ExplorerModel : ExplorerBase<TreeView, TreeViewItem, ListView, ListViewItem, InfoBar>, IDisposable
    {
        /// <summary>
        /// Set on the first Dispose call so later calls skip the teardown.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Watches only the directory last entered through NavigateTo and is replaced on every such
        /// navigation; navigating to "Computer" leaves it as it was.
        /// </summary>
        private FileSystemWatcher _fsw;
        /// <summary>
        /// Serialises the four watcher handlers, whose events can arrive concurrently on
        /// thread-pool threads, so item lookup and UI update happen as one step per event.
        /// </summary>
        private readonly object syncFSWUpdate = new object();

        /// <summary>
        /// Initialises a new instance of the <see cref="ExplorerModel"/> class.
        /// </summary>
        public ExplorerModel()
        {
            // Reset creates the views that NavigateTo and the watcher handlers dereference, so it
            // has to run before any navigation.
            Reset();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            { _disposed = true;
                // The watcher goes first so that no new events are raised into views that are
                // being torn down.
                _fsw?.Dispose();
                if (ListView != null)
                {
                    // Nulling the property lets the null-conditional checks in the handlers skip
                    // work after disposal.
                    ListView.Dispose(); ListView = null;
                }
                if (TreeView != null)
                {
                    TreeView.Dispose(); TreeView = null;
                }
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Navigates to a directory or file.
        /// </summary>
        /// <param name="path"></param>
        public override void NavigateTo(string path)
        {
            // A file path, a missing directory or null returns here without changing anything;
            // "Computer" is the only non-directory path accepted.
            if (!Directory.Exists(path) && path != "Computer") { return; }

            // The mode switch runs even when path equals CurrentPath. Entering drive mode also
            // forces the detail layout, while returning to file-system mode leaves the layout as
            // it was.
            if (path == "Computer" && ListView.Mode != ListMode.Drives)
            {
                ListView.Mode = ListMode.Drives; 
                ListView.Layout = ListLayout.Detail;
            }
            else if (path != "Computer" && ListView.Mode != ListMode.Filesystem)
            {
                ListView.Mode = ListMode.Filesystem;
            }

            // The comparison is an exact string match, so "C:\Temp" and "C:\temp" count as
            // different paths and both trigger a refresh.
            if (!string.IsNullOrEmpty(path) && CurrentPath != path)
            {
                try
                {
                    if (Directory.Exists(path) || path == "Computer")
                    {
                        // CurrentPath must be set before AddressBar.Add. Add selects the new
                        // entry, and that calls NavigateTo again with the same path; the
                        // re-entrant call then stops at the CurrentPath check above.
                        CurrentPath = path; // Set the current path
                        // During back or forward history navigation, Add inserts nothing, so
                        // moving through history does not add entries.
                        AddressBar.Add(CurrentPath);

                        if (path == "Computer")
                        {
                            if (SyncTreeView) { TreeView.Refresh(CurrentPath); }
                            ListView.Refresh(CurrentPath);
                        }
                        else
                        {
                            // The enumeration result is discarded. Its only effect is to throw
                            // UnauthorizedAccessException for an unreadable folder before the
                            // watcher and views change, although CurrentPath and the address bar
                            // already hold the new path at that point.
                            _ = new DirectoryInfo(path).GetDirectories();

                            // The watcher moves to the new folder before the views reload, so
                            // changes made during the refresh are still reported.
                            StartFileSystemMonitor(path);

                            if (SyncTreeView) { TreeView.Refresh(CurrentPath); }
                            ListView.Refresh(CurrentPath);
                        }
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Only access errors are reported to the user; any other exception propagates
                    // to the caller.
                    MessageBox.Show(ex.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Navigates to upper directory or 'Computer'.
        /// </summary>
        public override void NavigateToParent()
        {
            // Does nothing unless CurrentPath is an existing directory.
            if (Directory.Exists(CurrentPath))
            {
                DirectoryInfo ucp = new DirectoryInfo(CurrentPath);

                // For example, "C:\Users" has the root "C:\", so it navigates to "C:\". At "C:\"
                // the full name equals the root, so it navigates to "Computer".
                if (ucp.FullName != ucp.Root.ToString())
                {
                    NavigateTo(ucp.Parent.FullName);
                }
                else if (ucp.FullName == ucp.Root.ToString())
                {
                    NavigateTo("Computer");
                }
            }
        }

        /// <summary>
        /// Copies the data passed to an extern directory.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="dest"></param>
        /// <param name="effects"></param>
        public override void HandleDataObject(IDataObject obj, string dest, DragDropEffects effects)
        {
            // Only data that carries the FileDrop format is handled; anything else is ignored.
            if (!string.IsNullOrEmpty(dest) && obj != null && obj.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileDrop = (string[])obj.GetData(DataFormats.FileDrop);
                if (fileDrop?.Length > 0)
                {
                    // Dropping onto a file targets its folder. For example, dest "D:\a\b.txt"
                    // becomes "D:\a", and a non-existent destination ends the operation.
                    if (File.Exists(dest)) { dest = Path.GetDirectoryName(dest); }
                    if (!Directory.Exists(dest)) { return; }

                    // The Text format carries the identifier of the explorer the data came from.
                    // When it is absent the sender is empty, and HandleCopy treats that as local.
                    string sender = (string)(obj.GetData(DataFormats.Text)) ?? String.Empty;

                    // The first handler whose Sender matches and whose DataType is present in the
                    // data wins. The return after it skips the built-in copy.
                    for (int i = 0; i < CopyHandler.Count; i++)
                    {
                        if (sender == CopyHandler[i].Sender)
                        {
                            if (obj.GetDataPresent(CopyHandler[i].DataType))
                            {
                                bool move = false;
                                // Copy takes precedence: effects of Copy|Move give move = false,
                                // and effects with neither flag also give false.
                                if ((effects & DragDropEffects.Copy) == DragDropEffects.Copy)
                                {
                                    move = false;
                                }
                                else if ((effects & DragDropEffects.Move) == DragDropEffects.Move)
                                {
                                    move = true;
                                }
                                // "local" identifies this explorer as the receiving side.
                                CopyHandler[i].Action(this, obj.GetData(CopyHandler[i].DataType), sender, "local", dest, fileDrop, move);
                                return;
                            }
                        }
                    }

                    // Reached only when no registered handler matched the sender and data type.
                    HandleCopy(sender, dest, fileDrop, effects);
                }
            }
        }

        /// <summary>
        /// Resets all elements.
        /// </summary>
        /// <param name="onlyTreeList"></param>
        public override void Reset(bool onlyTreeList = false)
        {
            // Matches the drive mode that the new ListView starts in.
            CurrentPath = "Computer";
            // When onlyTreeList is true, the existing address bar and its history are kept.
            if (!onlyTreeList)
            {
                // The address bar calls back into NavigateTo and NavigateToParent, and "Computer"
                // is its first history entry. The constructor preselects the first special folder
                // without navigating. Each shell icon is resolved once here, at reset time.
                AddressBar = new Shares.Models.AddressBar            // AddressBar
                         (
                             new Action<string>(NavigateTo),
                             new Action(NavigateToParent),
                             "Computer",
                             new Shares.Models.AddressBarSpecialFolderItem[]
                             {
                                    new Shares.Models.AddressBarSpecialFolderItem(
                                        "Computer",
                                        "Computer",
                                        Helper.GetIcon(ElementType.Root, "Computer", true)),
                                  new Shares.Models.AddressBarSpecialFolderItem(
                                        "Desktop",
                                        Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                                        ImgConverter.IconToBitmapImage(
                                                Icons.OfPath(
                                                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                                                        useSmallIcon: true,
                                                        enableOverlay: true,
                                                        combine: false))),
                                  new Shares.Models.AddressBarSpecialFolderItem(
                                        "MyDocuments",
                                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                                        ImgConverter.IconToBitmapImage(
                                                Icons.OfPath(
                                                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                                                        useSmallIcon: true,
                                                        enableOverlay: true,
                                                        combine: false))),
                                  new Shares.Models.AddressBarSpecialFolderItem(
                                        "MyMusic",
                                        Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                                        ImgConverter.IconToBitmapImage(
                                                Icons.OfPath(
                                                    Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                                                        useSmallIcon: true,
                                                        enableOverlay: true,
                                                        combine: false))),
                                  new Shares.Models.AddressBarSpecialFolderItem(
                                        "MyPictures",
                                        Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                                        ImgConverter.IconToBitmapImage(
                                                Icons.OfPath(
                                                    Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                                                        useSmallIcon: true,
                                                        enableOverlay: true,
                                                        combine: false))),
                                  new Shares.Models.AddressBarSpecialFolderItem(
                                        "MyVideos",
                                        Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                                        ImgConverter.IconToBitmapImage(
                                                Icons.OfPath(
                                                    Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                                                        useSmallIcon: true,
                                                        enableOverlay: true,
                                                        combine: false))),
                                  new Shares.Models.AddressBarSpecialFolderItem(
                                        "Cookies",
                                        Environment.GetFolderPath(Environment.SpecialFolder.Cookies),
                                        ImgConverter.IconToBitmapImage(
                                                Icons.OfPath(
                                                    Environment.GetFolderPath(Environment.SpecialFolder.Cookies),
                                                        useSmallIcon: true,
                                                        enableOverlay: true,
                                                        combine: false))),
                                  new Shares.Models.AddressBarSpecialFolderItem(
                                        "Favorites",
                                        Environment.GetFolderPath(Environment.SpecialFolder.Favorites),
                                        ImgConverter.IconToBitmapImage(
                                                Icons.OfPath(
                                                    Environment.GetFolderPath(Environment.SpecialFolder.Favorites),
                                                        useSmallIcon: true,
                                                        enableOverlay: true,
                                                        combine: false))),
                                  new Shares.Models.AddressBarSpecialFolderItem(
                                        "History",
                                        Environment.GetFolderPath(Environment.SpecialFolder.History),
                                        ImgConverter.IconToBitmapImage(
                                                Icons.OfPath(
                                                    Environment.GetFolderPath(Environment.SpecialFolder.History),
                                                        useSmallIcon: true,
                                                        enableOverlay: true,
                                                        combine: false))),
                                  new Shares.Models.AddressBarSpecialFolderItem(
                                        "Internet-Cache",
                                        Environment.GetFolderPath(Environment.SpecialFolder.InternetCache),
                                        ImgConverter.IconToBitmapImage(
                                                Icons.OfPath(
                                                    Environment.GetFolderPath(Environment.SpecialFolder.InternetCache),
                                                        useSmallIcon: true,
                                                        enableOverlay: true,
                                                        combine: false))),
                                  new Shares.Models.AddressBarSpecialFolderItem(
                                        "SendTo",
                                        Environment.GetFolderPath(Environment.SpecialFolder.SendTo),
                                        ImgConverter.IconToBitmapImage(
                                                Icons.OfPath(
                                                    Environment.GetFolderPath(Environment.SpecialFolder.SendTo),
                                                        useSmallIcon: true,
                                                        enableOverlay: true,
                                                        combine: false))),
                             });
            }
            // The old views are disposed before being replaced. The InfoBar is built afterwards
            // because it is bound to the new ListView instance.
            TreeView?.Dispose(); TreeView = new TreeView(this);                                   // TreeView
            ListView?.Dispose(); ListView = new ListView(this) { Mode = ListMode.Drives}; // ListView
            InfoBar = new InfoBar(ListView);                                               // InfoBar
        }

        /// <summary>
        /// A path that does not exist leaves the current watcher running. Otherwise the previous
        /// watcher is disposed, so at most one folder is watched at a time.
        /// </summary>
        internal void StartFileSystemMonitor(string path)
        {
            if (Directory.Exists(path))
            {
                _fsw?.Dispose();
                // The watcher is non-recursive, so changes inside subfolders are not reported. It
                // only reacts to name changes of files and directories and to size changes, using
                // a 32768-byte event buffer.
                _fsw = new FileSystemWatcher
                {
                    Path = path,
                    EnableRaisingEvents = true,
                    IncludeSubdirectories = false,
                    InternalBufferSize = 32768,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size,
                    Filter = "*.*",
                };
                // These handlers run on thread-pool threads, not the UI thread.
                _fsw.Changed += OnChanged;
                _fsw.Created += OnCreated;
                _fsw.Renamed += OnRenamed;
                _fsw.Deleted += OnDeleted;
            }
        }

        /// <summary>
        /// Stops notifications until StartFileSystemMonitor creates a new watcher.
        /// </summary>
        internal void StopFileSystemMonitor()
        {
            _fsw?.Dispose(); _fsw = null;
        }

        /// <summary>
        /// Size changes reach here. The matching tree and list items are found by full path and
        /// reload their own data.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            TreeViewItem ti; ListViewItem li;

            lock (syncFSWUpdate)
            {
                // Searching ListView.Elements happens off the UI thread but inside the lock.
                li = SearchListItem(e.FullPath);
                ti = TreeView?.SearchItem(e.FullPath, TreeView?.SearchRoot());
                // Send is synchronous, so the lock is held until the UI thread has applied the
                // change. That keeps successive events applied in arrival order.
                SynchronizationContext.Send((x) =>
                {
                    ti?.FSMRefresh();
                    li?.FSMRefresh();
                    ListView?.Sort();
                }, null);
            }
        }
        private void OnCreated(object source, FileSystemEventArgs e)
        {
            TreeViewItem ti;

            lock (syncFSWUpdate)
            {
                // If the new entry has vanished before this runs, neither branch matches and the
                // event is dropped.
                if (Directory.Exists(e.FullPath))
                {
                    DirectoryInfo di = new DirectoryInfo(e.FullPath);

                    // The search result is discarded; the new item is added to the list
                    // regardless.
                    _ = SearchListItem(e.FullPath);
                    // The new folder goes under the tree node of its parent, if that node is
                    // present in the tree.
                    ti = TreeView?.SearchItem(di.Parent.FullName, TreeView?.SearchRoot());
                    SynchronizationContext.Send((x) =>
                    {
                        ti?.Children?.Add(new TreeViewItem(di, ti, TreeView));
                        if (ListView != null)
                        {
                            ListView.Elements.Add(new ListViewItem(di, ListView));
                            ListView.Sort();
                        }
                    }, null);

                    return;
                }
                if (File.Exists(e.FullPath))
                {
                    FileInfo fi = new FileInfo(e.FullPath);

                    // A shortcut whose target is an existing directory is also added to the tree,
                    // as a folder would be. For "x.lnk" the extension is ".lnk", matched without
                    // regard to case.
                    if (fi.Extension.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                    {
                        // The link object is disposed as soon as its target has been checked.
                        using (ShellLink shellLink = new ShellLink(fi.FullName))
                        {
                            if (!string.IsNullOrEmpty(shellLink.Path) && Directory.Exists(shellLink.Path))
                            {
                                ti = TreeView?.SearchItem(fi.DirectoryName, TreeView?.SearchRoot());
                                SynchronizationContext.Send((x) =>
                                {
                                    ti?.Children?.Add(new TreeViewItem(fi, ti, TreeView));
                                }, null);
                            }
                        }
                    }

                    // Every created file, shortcut or not, is added to the list.
                    _ = SearchListItem(e.FullPath);
                    SynchronizationContext.Send((x) =>
                    {
                        if (ListView != null)
                        {
                            ListView.Elements.Add(new ListViewItem(fi, ListView));
                            ListView.Sort();
                        }
                    }, null);
                    return;
                }
            }
        }
        /// <summary>
        /// Items are looked up by their old path and renamed in place, so the same objects remain
        /// in the views.
        /// </summary>
        private void OnRenamed(object source, RenamedEventArgs e)
        {
            TreeViewItem ti; ListViewItem li;

            lock (syncFSWUpdate)
            {
                li = SearchListItem(e.OldFullPath);
                ti = TreeView?.SearchItem(e.OldFullPath, TreeView?.SearchRoot());
                SynchronizationContext.Send((x) =>
                {
                    ti?.FSMRename(e.FullPath);
                    li?.FSMRename(e.FullPath);
                    ListView?.Sort();
                }, null);
            }
        }
        /// <summary>
        /// The tree node is removed from its parent's children. If no list item matched, li is null
        /// and Remove leaves the collection unchanged.
        /// </summary>
        private void OnDeleted(object source, FileSystemEventArgs e)
        {
            TreeViewItem ti; ListViewItem li;

            lock (syncFSWUpdate)
            {
                li = SearchListItem(e.FullPath);
                ti = TreeView?.SearchItem(e.FullPath, TreeView?.SearchRoot());
                SynchronizationContext.Send((x) =>
                {
                    ti?.Parent?.Children?.Remove(ti);
                    if (ListView != null)
                    {
                        ListView.Elements.Remove(li);
                    }
                }, null);
            }
        }

        /// <summary>
        /// Only data from this explorer or from an unnamed sender is handled; other senders are
        /// ignored.
        /// </summary>
        private static void HandleCopy(string sender, string dest, string[] data, DragDropEffects effects)
        {
            if (string.IsNullOrEmpty(sender) || sender == "local")
            {
                // Dropping a folder onto itself aborts the whole operation.
                if (data.Contains(dest)) { return; }
                // A value of true selects Shell.Copy below and false selects Shell.Move. Effects
                // of exactly Move therefore move, and any other value copies unless changed below.
                bool move = effects != DragDropEffects.Move;
                // d[0] holds the destination folder, so the target for s[i] is d[i + 1].
                int sIndex = 0, dIndex = 1;
                string[] s = new string[data.Length], d = new string[data.Length + 1];
                d[0] = dest;
                foreach (var item in data)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        if (File.Exists(item))
                        {
                            // If any dropped file already sits in dest, for example "C:\b\x.txt"
                            // dropped on "C:\b", the whole batch is abandoned.
                            if (item == Path.Combine(dest, Path.GetFileName(item))) { return; }
                            s[sIndex] = item; d[dIndex] = Path.Combine(dest, Path.GetFileName(item));
                            // With no effect given, a drop on the same drive moves. For example,
                            // "C:\a\x.txt" to "C:\b" shares root "C:\" and moves, while a drop to
                            // "D:\b" copies.
                            if (effects == DragDropEffects.None && Path.GetPathRoot(dest) == Path.GetPathRoot(item))
                            {
                                move = false;
                            }
                        }
                        else if (Directory.Exists(item))
                        {
                            DirectoryInfo di = new DirectoryInfo(item);

                            // The same guard applies to folders: a folder dropped onto its own
                            // parent ends the whole operation.
                            if (item == Path.Combine(dest, di.Name)) { return; }
                            s[sIndex] = item; d[dIndex] = Path.Combine(dest, di.Name);
                            if (effects == DragDropEffects.None && Path.GetPathRoot(dest) == Path.GetPathRoot(item))
                            {
                                move = false;
                            }
                        }
                        // Both indexes advance together for every non-empty item, which keeps each
                        // source aligned with its target.
                        sIndex++; dIndex++;
                    }
                }
                if (move)
                {
                    Shell.Copy(s, d);
                }
                else
                {
                    Shell.Move(s, d);
                }

            }
        }

        /// <summary>
        /// Linear search by exact path string; returns null when nothing matches. It requires
        /// ListView to be non-null.
        /// </summary>
        private ListViewItem SearchListItem(string path)
        {
            foreach (ListViewItem li in ListView.Elements)
            {
                if (li.Path == path)
                { return li; }
            }
            return null;
        }
    }
}
