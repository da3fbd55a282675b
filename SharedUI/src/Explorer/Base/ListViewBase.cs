/*
 * Adds list behaviour to the explorer view. It keeps the set of selected items and raises
 * SelectionChanged, which can be held back during multi-selection. It also reorders Elements in
 * place after sorting by type and direction. Items add and remove themselves in SelectedItems when
 * their IsSelected changes, and StopSelection narrows the selection to one item or none. ISortBy
 * and ISortDirection run the sort on a worker task, while IsBusy is set through the shared
 * SynchronizationContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SharedUI.Internal;
using SharedUI.SoldeVik;

namespace SharedUI.Explorer.Base;

[Bindable(true)]
public abstract class ListViewBase<TView, TItem> : ViewBase<TView, TItem> where TView : ListViewBase<TView, TItem>
    where TItem : ListViewItemBase<TItem, TView>
{
    private bool _hasItems;
    private int _filesCount;
    private int _foldersCount;
    private ListMode _mode;
    private ListLayout _layout;
    private SortType _sortType;
    private SortDirection _sortDirection;
    private ICommand _iLayout;
    private ICommand _iOnDragEnter;
    private ICommand _iOnMouseDown;
    private ICommand _iOnMouseUp;
    private ICommand _iSortBy;
    private ICommand _iSortDirection;

    protected ListViewBase()
    {
        // HasItems follows every change to Elements; Sort uses it to skip empty lists and to stop
        // when the list is emptied mid-sort.
        Elements.CollectionChanged += (s, e) => { HasItems = Elements.Count > 0; };
    }

    /// <summary>
    /// Filled and emptied by the items' IsSelected setter, not by this class.
    /// </summary>
    public IList<TItem> SelectedItems { get; } = new List<TItem>();

    /// <summary>
    /// While true, OnSelectionChanged raises nothing, so a batch of selection changes can end with
    /// a single event.
    /// </summary>
    protected bool IsSelecting { get; set; }

    public int FilesCount
    {
        get => _filesCount;
        protected set
        {
            if (_filesCount == value)
                return;

            _filesCount = value;
            OnPropertyChanged(nameof(FilesCount));
        }
    }

    public int FoldersCount
    {
        get => _foldersCount;
        protected set
        {
            if (_foldersCount == value)
                return;

            _foldersCount = value;
            OnPropertyChanged(nameof(FoldersCount));
        }
    }

    public bool HasItems
    {
        get => _hasItems;
        private set
        {
            if (_hasItems == value)
                return;

            _hasItems = value;
            OnPropertyChanged(nameof(HasItems));
        }
    }

    public ListLayout Layout
    {
        get => _layout;
        set
        {
            if (_layout == value)
                return;

            _layout = value;
            OnPropertyChanged(nameof(Layout));
        }
    }

    public ListMode Mode
    {
        get => _mode;
        set
        {
            if (_mode == value)
                return;

            _mode = value;
            OnPropertyChanged(nameof(Mode));
        }
    }

    /// <summary>
    /// Assigning a different item raises SelectionChanged unless IsSelecting is set; assigning the
    /// current item does nothing.
    /// </summary>
    public override TItem SelectedItem
    {
        get => base.SelectedItem;
        set
        {
            if (base.SelectedItem != value)
            {
                base.SelectedItem = value;
                OnSelectionChanged();
            }
        }
    }

    public void Sort() => Sort(CancellationToken.None);

    /// <summary>
    /// Only one sort runs at a time under syncSort. The elements are copied and sorted with the
    /// items' CompareTo. Elements is then brought into that order one Move at a time under
    /// ElementsSyncObject. Example: [b, a, c] sorts to [a, b, c]; at i = 0, a is found at index 1
    /// and moved to 0, and b and c are then already in place.
    /// </summary>
    public void Sort(CancellationToken cancellationToken)
    {
        if (!HasItems)
            return;

        lock (syncSort)
        {
            // Send waits until the context has applied the update, so IsBusy is true before any
            // element moves.
            SynchronizationContext.Send(x => { IsBusy = true; }, null);

            List<TItem> sortList = Elements.ToList();
            sortList.Sort();
            // Descending reverses the whole ascending order, so files then come ahead of folders.
            if (SortDirection == SortDirection.Descending)
                sortList.Reverse();
            for (var i = 0; i < sortList.Count; i++)
            {
                // Cancellation or an emptied list stops the reorder early and leaves Elements
                // partly sorted; IsBusy is still reset below.
                if (cancellationToken.IsCancellationRequested || !HasItems)
                    break;

                int curIndex;
                lock (ElementsSyncObject)
                    if ((curIndex = Elements.IndexOf(sortList[i])) != i)
                        Elements.Move(curIndex, i);
            }

            SynchronizationContext.Send(x => { IsBusy = false; }, null);
        }
    }

    public SortDirection SortDirection
    {
        get => _sortDirection;
        set
        {
            if (_sortDirection == value)
                return;

            _sortDirection = value;
            OnPropertyChanged(nameof(SortDirection));
        }
    }

    public SortType SortType
    {
        get => _sortType;
        set
        {
            if (_sortType == value)
                return;

            _sortType = value;
            OnPropertyChanged(nameof(SortType));
        }
    }

    public ICommand ILayout =>
        _iLayout ?? (_iLayout = new UICommand<ListLayout>(p => { Layout = p; }));

    /// <summary>
    /// Dragging file-drop data onto the list clears the whole selection.
    /// </summary>
    public override ICommand IOnDragEnter =>
        _iOnDragEnter ?? (_iOnDragEnter = new UICommand<DragEventArgs>(p =>
        {
            if (p?.Data is DataObject dataObject && dataObject.ContainsFileDropList())
                StopSelection();
        }));

    /// <summary>
    /// With the left button pressed and Helper.IsModifierKeyPressed true, selection events are held
    /// back until the matching mouse up, which raises one event.
    /// </summary>
    public virtual ICommand IOnMouseDown => _iOnMouseDown ?? (_iOnMouseDown =
        new UICommand<MouseButtonEventArgs>(p =>
        {
            if (p.LeftButton == MouseButtonState.Pressed && Helper.IsModifierKeyPressed)
                IsSelecting = true;
        }));

    public virtual ICommand IOnMouseUp => _iOnMouseUp ?? (_iOnMouseUp =
        new UICommand<MouseButtonEventArgs>(p =>
        {
            if (p.LeftButton == MouseButtonState.Released && Helper.IsModifierKeyPressed)
            {
                IsSelecting = false;
                OnSelectionChanged();
            }
        }));

    public abstract ICommand IOpen { get; }

    /// <summary>
    /// Choosing the current sort type again flips the direction; choosing another type keeps the
    /// direction. In both cases the list is resorted on a worker task.
    /// </summary>
    public ICommand ISortBy => _iSortBy ?? (_iSortBy =
        new UICommandSemiAsync<SortType>(async p =>
        {
            if (SortType == p)
                SortDirection = SortDirection == SortDirection.Descending
                    ? SortDirection.Ascending
                    : SortDirection.Descending;
            else SortType = p;
            await Task.Run(Sort);
        }));
    public ICommand ISortDirection => _iSortDirection ?? (_iSortDirection =
        new UICommandSemiAsync<SortDirection>(async p =>
        {
            SortDirection = p;
            await Task.Run(Sort);
        }));

    // ReSharper disable once InconsistentlySynchronizedField
    private event SelectionChangedEventHandler _selectionChanged;

    /// <summary>
    /// Handlers are stored in a private delegate so that OnSelectionChanged can raise it with
    /// EventArgs.Empty.
    /// </summary>
    public event SelectionChangedEventHandler SelectionChanged
    {
        add => _selectionChanged += value;
        remove
        {
            if (_selectionChanged != null)
                _selectionChanged -= value;
        }
    }

    #region MultiSelect

    protected void OnSelectionChanged()
    {
        if (!IsSelecting)
            _selectionChanged?.Invoke(this, EventArgs.Empty);
    }

    internal void StopSelection() => StopSelection(default);

    /// <summary>
    /// IsSelecting holds back events while items are deselected. A copy is iterated because each
    /// deselected item removes itself from SelectedItems. All items except the given one are
    /// cleared, or all of them when it is null. The final SelectedItem assignment raises at most
    /// one SelectionChanged.
    /// </summary>
    internal void StopSelection(TItem item)
    {
        IsSelecting = true;
        List<TItem> temp = SelectedItems.ToList();
        if (item != null)
        {
            foreach (TItem i in temp)
                if (!i.Equals(item))
                    i.IsSelected = false;
        }
        else foreach (TItem i in temp)
            i.IsSelected = false;

        IsSelecting = false;
        SelectedItem = item;
    }

    #endregion // MultiSelect

    #region Sort

    private readonly object syncSort = new();

    #endregion // Sort
}
