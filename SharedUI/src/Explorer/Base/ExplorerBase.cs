/*
 * Holds the state and commands shared by file browsers made of an address bar, tree view, list
 * view and info bar. Each of these parts is exposed as a property that raises change notifications
 * only when the value actually changes. Navigation, data-object handling and reset are left to
 * subclasses. HandleClipboard reads the clipboard and passes it to HandleDataObject together with
 * the drop effect stored there. The CopyHandler list keeps one handler per sender and is changed
 * only under syncCopyHandler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using SharedUI.Base;
using SharedUI.Explorer.Shares.Models;
using SharedUI.Tools;
using SharedUI.SoldeVik;

namespace SharedUI.Explorer.Base;

/// <summary>
/// Class ExplorerBase.
/// Implements the <see cref="INotify" />
/// </summary>
public abstract class ExplorerBase<TTreeView, TTreeItem, TListView, TListItem, TInfoBar> : INotify
    where TTreeView : TreeViewBase<TTreeView, TTreeItem>
    where TTreeItem : TreeViewItemBase<TTreeItem, TTreeView>
    where TListView : ListViewBase<TListView, TListItem>
    where TListItem : ListViewItemBase<TListItem, TListView>
    where TInfoBar : InfoBarBase<TListView, TListItem>
{
    // CopyHandler
    protected List<CopyHandler> CopyHandler { get; } = new();

    // CTOR
    protected ExplorerBase()
    {
        // Captures the context of the constructing thread, so later work can be posted back to it;
        // it is null when that thread has none.
        SynchronizationContext = SynchronizationContext.Current;
    }

    // Properties
    private string        _path;
    /// <summary>
    /// Starts in vertical layout.
    /// </summary>
    private ViewLayout    _layout = ViewLayout.Vertical;
    private bool          _syncTreeView;
    private AddressBar    _addressBar;
    private TTreeView     _treeView;
    private TListView     _listView;
    private TInfoBar      _infoBar;
    private ICommand      _iLayout;
    private ICommand      _iSyncTreeView;
    /// <summary>
    /// Guards every change to the CopyHandler list made by RegisterCopyHandler and
    /// UnregisterCopyHandler.
    /// </summary>
    private readonly object syncCopyHandler = new();


    // CurrentPath
    public string CurrentPath
    {
        get => _path;
        protected set
        {
            if (_path != value)
            {
                _path = value;
                OnPropertyChanged(nameof(CurrentPath));
            }
        }
    }
    // Layout
    public ViewLayout Layout
    {
        get => _layout;
        set
        {
            if (_layout != value)
            {
                _layout = value;
                OnPropertyChanged(nameof(Layout));
            }
        }
    }
    // SynchronizationContext
    public SynchronizationContext SynchronizationContext { get; }
    // SyncTreeView
    public bool SyncTreeView
    {
        get => _syncTreeView;
        set
        {
            if (_syncTreeView != value)
            {
                _syncTreeView = value;
                OnPropertyChanged(nameof(SyncTreeView));
            }
        }
    }
    // AddressBar
    public AddressBar AddressBar
    {
        get => _addressBar;
        protected set
        {
            // Reference comparison, so assigning the same instance again raises no notification.
            if (!ReferenceEquals(_addressBar, value))
            {
                _addressBar = value;
                OnPropertyChanged(nameof(AddressBar));
            }
        }
    }
    // TreeView
    public TTreeView TreeView
    {
        get => _treeView;
        protected set
        {
            if (!ReferenceEquals(_treeView, value))
            {
                _treeView = value;
                OnPropertyChanged(nameof(TreeView));
            }
        }
    }
    // ListView
    public TListView ListView
    {
        get => _listView;
        protected set
        {
            if (!ReferenceEquals(_listView, value))
            {
                _listView = value;
                OnPropertyChanged(nameof(ListView));
            }
        }
    }
    // InfoBar
    public TInfoBar InfoBar
    {
        get => _infoBar;
        protected set
        {
            if (!ReferenceEquals(_infoBar, value))
            {
                _infoBar = value;
                OnPropertyChanged(nameof(InfoBar));
            }
        }
    }

    // Navigate To
    /// <summary>
    /// Navigates to.
    /// </summary>
    /// <param name="path">The path.</param>
    public abstract void NavigateTo(string path);

    // Navigate To Parent
    /// <summary>
    /// Navigates to parent.
    /// </summary>
    public abstract void NavigateToParent();

    // HandleClipboard
    /// <summary>
    /// Handles the clipboard.
    /// </summary>
    /// <param name="dest">The dest.</param>
    public void HandleClipboard(string dest)
    {
        var effect = DragDropEffects.None;
        // WPF clipboard access must run on an STA thread, such as the UI thread.
        var clip   = Clipboard.GetDataObject();
        // The effect comes from a DragDropEffects entry stored with the clipboard data; without
        // one it stays None.
        if (clip.GetDataPresent(typeof(DragDropEffects))) effect = (DragDropEffects)clip.GetData(typeof(DragDropEffects));
        HandleDataObject(clip, dest, effect);
    }

    // HandleDataObject
    /// <summary>
    /// Handles the data object.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <param name="dest">The dest.</param>
    /// <param name="effects">The effects.</param>
    public abstract void HandleDataObject(IDataObject obj, string dest, DragDropEffects effects);

    // Reset
    /// <summary>
    /// Resets the specified only tree list.
    /// </summary>
    /// <param name="onlyTreeList">if set to <c>true</c> [only tree list].</param>
    public abstract void Reset(bool onlyTreeList = false);

    // RegisterCopyHandler
    /// <summary>
    /// Registers custom copy handler, for example load files of Google-Drive from an other drive. Only one method possible at time.
    /// </summary>
    /// <param name="sender">Your copy-handling identifier</param>
    /// <param name="dataType">Your data objects type</param>
    /// <param name="action">Your implemented method</param>
    /// <exception cref="ArgumentNull"><paramref name="sender"/> or <paramref name="dataType"/> or <paramref name="action"/> is null.</exception>
    /// <exception cref="ArgumentNullEmpty"><paramref name="sender"/> is empty.</exception>
    public void RegisterCopyHandler(string sender, Type dataType, CopyWindow action)
    {
        // Arguments are checked before taking the lock, so an invalid call leaves the list
        // unchanged.
        if (string.IsNullOrEmpty(sender))
            throw ExFactory.ArgumentNullOrEmpty(nameof(sender), typeof(string));
        if (dataType == null)
            throw ExFactory.ArgumentNull(nameof(dataType), typeof(Type));
        if (action == null)
            throw ExFactory.ArgumentNull(nameof(action), typeof(CopyWindow));

        lock(syncCopyHandler)
        {
            // Any handler already registered for this sender is removed first, so registering "A"
            // twice leaves one entry, holding the second action, at the end of the list.
            for (var i = 0; i < CopyHandler.Count; i++)
                if (CopyHandler[i].Sender == sender)
                {
                    CopyHandler.Remove(CopyHandler[i]);
                    break;
                }

            CopyHandler.Add(new CopyHandler(sender, dataType, action));
        }
    }

    // UnregisterCopyHandler
    /// <summary>
    /// Removes an previously custom copy handler.
    /// </summary>
    /// <param name="sender">Your copy-handling identifier</param>
    /// <exception cref="ArgumentNullEmpty"><paramref name="sender"/> is null or empty.</exception>
    public void UnregisterCopyHandler(string sender)
    {
        if (string.IsNullOrEmpty(sender))
            throw ExFactory.ArgumentNullOrEmpty(nameof(sender), typeof(string));

        lock (syncCopyHandler)
        {
            // An unknown sender is a no-op; only the first matching entry is removed, and
            // registration keeps one entry per sender.
            for (var i = 0; i < CopyHandler.Count; i++)
                if (CopyHandler[i].Sender == sender)
                {
                    CopyHandler.Remove(CopyHandler[i]);
                    return;
                }
        }
    }

    // ILayout
    public ICommand ILayout => _iLayout ??= new UICommand<ViewLayout>(p => { Layout = p; });

    // ISyncTreeView
    public ICommand ISyncTreeView => _iSyncTreeView ??= new UICommand(_ => { SyncTreeView = !SyncTreeView; });
}
