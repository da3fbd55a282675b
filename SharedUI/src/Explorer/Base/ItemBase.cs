/*
 * Base for explorer items bound to a root view. It tracks selection and rename state, exposes UI
 * commands for drag, edit and rename that are created on demand, and defines ordering and value
 * equality. Selecting an item makes it the root view's SelectedItem, and the thread context is
 * copied from that view at construction. Ordering puts container kinds ahead of files and leaves
 * every other pair equal for derived classes to refine. Equality and hashing combine the same set
 * of state fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SharedUI.Base;
using SharedUI.Tools;
using SharedUI.SoldeVik;

namespace SharedUI.Explorer.Base;

[Bindable(true)]
[Serializable]
public abstract class ItemBase<TItem, TView> : INotify, IComparable<ItemBase<TItem, TView>>, IEquatable<ItemBase<TItem, TView>>
    where TItem : ItemBase<TItem, TView> where TView : ViewBase<TView, TItem>
{
    private bool _isSelected;
    private ICommand _iOnDragEnter;
    private ICommand _iOnDragLeave;
    private ICommand _iOnEditLoaded;
    private ICommand _iOnLostFocus;
    private ICommand _iRename;

    protected ItemBase(TView rootModel)
    {
        // A null root view throws, so RootModel and SynchronizationContext are always set.
        RootModel = rootModel ?? throw ExFactory.ArgumentNull(nameof(rootModel), typeof(TView));
        SynchronizationContext = rootModel.SynchronizationContext;
    }

    protected Point DragStartPoint { get; set; }

    protected TView RootModel { get; }

    public virtual bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
                return;

            // The assignment stores the new value and tests it. Only a change to true pushes this
            // item into RootModel.SelectedItem; deselecting leaves that property as it was.
            if (_isSelected = value)
                RootModel.SelectedItem = (TItem) this;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public SynchronizationContext SynchronizationContext { get; }

    public virtual ElementType ID { get; protected set; }

    public abstract IEnumerable<object> ContextMenu { get; }

    /// <summary>
    /// Each command is built on first access and cached in its field, so bindings get the same
    /// instance every time. Dragging file-drop data over the item selects it, and dragging it away
    /// deselects it.
    /// </summary>
    public virtual ICommand IOnDragEnter =>
        _iOnDragEnter ?? (_iOnDragEnter = new UICommand<DragEventArgs>(p =>
        {
            if (p?.Data is DataObject dataObject && dataObject.ContainsFileDropList())
                IsSelected = true;
        }));

    public virtual ICommand IOnDragLeave =>
        _iOnDragLeave ?? (_iOnDragLeave = new UICommand<DragEventArgs>(p =>
        {
            if (p?.Data is DataObject dataObject && dataObject.ContainsFileDropList())
                IsSelected = false;
        }));

    public ICommand IOnEditLoaded =>
        _iOnEditLoaded ?? (_iOnEditLoaded = new UICommand<RoutedEventArgs>(p =>
        {
            // When the edit box loads, its whole text is selected and it takes keyboard focus, so
            // typing replaces the name.
            if (p?.Source is TextBoxBase tb)
            {
                tb.SelectAll();
                Keyboard.Focus(tb);
            }
        }));

    public abstract bool IsRename { get; set; }

    /// <summary>
    /// Leaving the edit box ends rename mode; RenameSave is not called from here.
    /// </summary>
    public ICommand IOnLostFocus => _iOnLostFocus ?? (_iOnLostFocus = new UICommand<RoutedEventArgs>(p => IsRename = false));

    public abstract string Name { get; set; }

    public virtual ICommand IRename => _iRename ?? (_iRename = new UICommand(p => IsRename = true));

    public abstract ICommand IOnMouseLeftButtonDown { get; }

    public abstract ICommand IOnMouseLeftButtonUp { get; }

    public abstract ICommand IOnMouseMove { get; }

    public abstract string Path { get; }

    public virtual string SymPath { get; protected set; }

    public abstract bool RenameSave();

    protected virtual void NotifyUI()
    {
        OnPropertyChanged(nameof(ID));
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Path));
        OnPropertyChanged(nameof(SymPath));
    }

    #region IComparable<TItem>, IEquatable<TItem>

    /// <summary>
    /// Returns -1 when this item is a container (Root, Directory, Drive, Mount, SDCard,
    /// SymlinkDirectory) and the other is a File or SymlinkFile. Returns 1 in the reverse case and
    /// 0 otherwise, which covers two containers, two files and any other kind. Example: Directory
    /// vs File gives -1, File vs Drive gives 1, File vs File gives 0. A null item gives 1.
    /// </summary>
    public virtual int CompareTo(TItem item)
    {
        if (item == null)
            return 1;
        if (ID == ElementType.Root || ID == ElementType.Directory || ID == ElementType.Drive || ID == ElementType.Mount ||
            ID == ElementType.SDCard || ID == ElementType.SymlinkDirectory)
        {
            if (item.ID == ElementType.File || item.ID == ElementType.SymlinkFile)
                return -1;
        }

        if (item.ID == ElementType.Root || item.ID == ElementType.Directory || item.ID == ElementType.Drive ||
            item.ID == ElementType.Mount || item.ID == ElementType.SDCard || item.ID == ElementType.SymlinkDirectory)
        {
            if (ID == ElementType.File || ID == ElementType.SymlinkFile)
                return 1;
        }

        return 0;
    }

    /// <summary>
    /// An argument that is not a TItem becomes null through the cast and so compares as 1.
    /// </summary>
    public int CompareTo(ItemBase<TItem, TView> obj) => CompareTo(obj as TItem);

    /// <summary>
    /// Items are equal only when every listed value matches, including IsSelected, IsRename and
    /// DragStartPoint, and both share the same root view instance.
    /// </summary>
    public virtual bool Equals(TItem item)
    {
        if (item == null)
            return false;

        return DragStartPoint == item.DragStartPoint &&
               ReferenceEquals(RootModel, item.RootModel) &&
               IsRename == item.IsRename &&
               IsSelected == item.IsSelected &&
               ID == item.ID &&
               Name == item.Name &&
               Path == item.Path &&
               SymPath == item.SymPath;
    }

    public bool Equals(ItemBase<TItem, TView> obj) => Equals(obj as TItem);

    public override bool Equals(object obj) => Equals(obj as TItem);

    /// <summary>
    /// Hashes the same fields that Equals compares, multiplying by 263 at each step. Unchecked lets
    /// the products wrap on overflow instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            int hash = (4861 * 263 + DragStartPoint.GetHashCode()) * 263 + (RootModel?.GetHashCode() ?? 0);
            hash = (((hash * 263 + IsRename.GetHashCode()) * 263 + IsSelected.GetHashCode()) * 263 + ID.GetHashCode()) * 263
                   + (Name?.GetHashCode(StringComparison.Ordinal) ?? 0);
            hash = hash * 263 + (Path?.GetHashCode(StringComparison.Ordinal) ?? 0);
            return hash * 263 + (SymPath?.GetHashCode(StringComparison.Ordinal) ?? 0);
        }
    }

    /// <summary>
    /// Two nulls are equal, and a single null is unequal to any item.
    /// </summary>
    public static bool operator ==(ItemBase<TItem, TView> left, ItemBase<TItem, TView> right)
    {
        if (left is not null)
            return left.Equals(right);
        return right is null;
    }

    public static bool operator !=(ItemBase<TItem, TView> left, ItemBase<TItem, TView> right) => !(left == right);

    /// <summary>
    /// Null sorts first: null &lt; item is true and null &lt; null is false. A non-null left
    /// operand defers to CompareTo, which rates a null right operand as smaller.
    /// </summary>
    public static bool operator <(ItemBase<TItem, TView> left, ItemBase<TItem, TView> right)
    {
        if (left is not null)
            return left.CompareTo(right) < 0;
        return right is not null;
    }

    /// <summary>
    /// With a null left operand, &lt;= is always true and &gt; always false; &gt;= is true only
    /// when both operands are null.
    /// </summary>
    public static bool operator <=(ItemBase<TItem, TView> left, ItemBase<TItem, TView> right)
    {
        if (left is not null)
            return left.CompareTo(right) <= 0;
        return true;
    }

    public static bool operator >(ItemBase<TItem, TView> left, ItemBase<TItem, TView> right)
    {
        if (left is not null)
            return left.CompareTo(right) > 0;
        return false;
    }

    public static bool operator >=(ItemBase<TItem, TView> left, ItemBase<TItem, TView> right)
    {
        if (left is not null)
            return left.CompareTo(right) >= 0;
        return right is null;
    }

    #endregion IComparable<TItem>, IEquatable<TItem>
}
