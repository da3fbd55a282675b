/*
 * Adds list-row behaviour to explorer items: file metadata for display and sorting, syncing of
 * IsSelected into the root view's SelectedItems, and mouse handling that chooses between
 * selecting, opening and starting a rename. Ordering first applies the base rule of containers
 * before files, then the root view's SortType. Equality and hashing extend the base with the
 * metadata fields.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using SharedUI.Internal;
using SharedUI.SoldeVik;

namespace SharedUI.Explorer.Base;

[Bindable(true)]
public abstract class ListViewItemBase<TItem, TView> : ItemBase<TItem, TView>
    where TItem : ListViewItemBase<TItem, TView> where TView : ListViewBase<TView, TItem>
{
    private long _cTMin;
    private long _cTMax;
    private ICommand _iOnMouseLeftButtonDown;
    private ICommand _iOnMouseLeftButtonUp;

    protected ListViewItemBase(TView rootModel) : base(rootModel)
    {
    }

    public abstract DateTime CreationTime { get; }

    public override bool IsSelected
    {
        get => base.IsSelected;
        set
        {
            if (base.IsSelected == value)
                return;

            // The base setter runs first, so RootModel.SelectedItem and the change notification
            // update before the item is added to or removed from SelectedItems.
            if (base.IsSelected = value)
            {
                RootModel.SelectedItems.Add((TItem) this);
                return;
            }

            RootModel.SelectedItems.Remove((TItem) this);
        }
    }

    public abstract DateTime LastAccessTime { get; }

    public abstract DateTime LastWriteTime { get; }

    public virtual long SizeFree { get; protected set; }

    public virtual int SizeUse { get; protected set; }

    public abstract long Size { get; }

    public abstract string Type { get; }

    public override ICommand IOnMouseLeftButtonDown =>
        _iOnMouseLeftButtonDown ?? (_iOnMouseLeftButtonDown = new UICommand<MouseButtonEventArgs>(p =>
        {
            // Recorded on every press, before the early returns, so a drag can begin from any
            // click.
            DragStartPoint = p.GetPosition(null);

            if (IsRename || Helper.IsModifierKeyPressed)
                return;

            // A click on an unselected item reduces the selection to this item alone.
            if (!IsSelected)
                RootModel.StopSelection((TItem) this);

            // On an item inside a multi-selection, the press is marked handled and ends here. The
            // release handler then reduces the selection to this item.
            if (IsSelected && RootModel.SelectedItems.Count > 1)
            {
                p.Handled = true;
                return;
            }

            if (IsSelected)
            {
                // A click on an already selected item opens a rename window from one to two
                // double-click times after it, unless a window is still open. Example with
                // DoubleClickTime 500: a click at 1000 ms sets the window to 1500 to 2500. A later
                // click at 1800 starts rename and clears the window. A click at 1200 falls before
                // the window and, if it counts as a double click, opens the item instead.
                if ((_cTMin == 0 && _cTMax == 0) || p.Timestamp > _cTMax)
                {
                    _cTMin = p.Timestamp + SystemInformation.DoubleClickTime;
                    _cTMax = p.Timestamp + SystemInformation.DoubleClickTime * 2;
                }

                if (p.Timestamp > _cTMin && p.Timestamp < _cTMax)
                {
                    IsRename = true;
                    _cTMin = 0;
                    _cTMax = 0;
                    return;
                }

                if (p.ClickCount == 2)
                {
                    RootModel.IOpen.Execute("open");
                    p.Handled = true;
                }
            }
        }));

    public override ICommand IOnMouseLeftButtonUp =>
        _iOnMouseLeftButtonUp ?? (_iOnMouseLeftButtonUp = new UICommand<MouseButtonEventArgs>(p =>
        {
            // Releasing without a modifier narrows the selection to this item.
            if (IsSelected && !Helper.IsModifierKeyPressed)
                RootModel.StopSelection((TItem) this);
        }));

    protected override void NotifyUI()
    {
        base.NotifyUI();

        OnPropertyChanged(nameof(CreationTime));
        OnPropertyChanged(nameof(LastAccessTime));
        OnPropertyChanged(nameof(LastWriteTime));
        OnPropertyChanged(nameof(Size));
        OnPropertyChanged(nameof(Type));
        OnPropertyChanged(nameof(SizeFree));
        OnPropertyChanged(nameof(SizeUse));
    }

    #region IComparable<TItem>, IEquatable<TItem>

    /// <summary>
    /// Ties left by the base rule are broken by the root view's SortType. Names and types are
    /// compared ordinally, ignoring case, and any other SortType leaves items equal. Example with
    /// Name: "a.txt" against "B.txt" gives a negative result.
    /// </summary>
    public override int CompareTo(TItem item)
    {
        if (item == null)
            return 1;
        var cmp = base.CompareTo(item);

        return cmp != 0
            ? cmp
            : RootModel.SortType switch
            {
                SortType.Date => CreationTime.CompareTo(item.CreationTime),
                SortType.Name => string.Compare(Name, item.Name, StringComparison.OrdinalIgnoreCase),
                SortType.Size => Size.CompareTo(item.Size),
                SortType.Type => string.Compare(Type, item.Type, StringComparison.OrdinalIgnoreCase),
                _ => 0
            };
    }

    /// <summary>
    /// Adds the metadata fields to the base comparison; GetHashCode folds the same fields into the
    /// base hash.
    /// </summary>
    public override bool Equals(TItem item)
    {
        if (item == null)
            return false;

        return base.Equals(item) &&
           CreationTime == item.CreationTime &&
           LastAccessTime == item.LastAccessTime &&
           LastWriteTime == item.LastWriteTime &&
           Size == item.Size &&
           Type == item.Type &&
           SizeFree == item.SizeFree &&
           SizeUse == item.SizeUse;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            int hash = ((((base.GetHashCode() * 263 + CreationTime.GetHashCode()) * 263 + LastAccessTime.GetHashCode()) * 263
                         + LastWriteTime.GetHashCode()) * 263 + Size.GetHashCode()) * 263
                       + (Type?.GetHashCode(StringComparison.Ordinal) ?? 0);
            return (hash * 263 + SizeFree.GetHashCode()) * 263 + SizeUse.GetHashCode();
        }
    }

    #endregion IComparable<TItem>, IEquatable<TItem>
}
