/*
 * Adds tree behaviour to the explorer view: refreshing the selected node, and finding a node by
 * path by walking down from a given item.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace SharedUI.Explorer.Base;

[Bindable(true)]
public abstract class TreeViewBase<TView, TItem> : ViewBase<TView, TItem>
    where TView : TreeViewBase<TView, TItem> where TItem : TreeViewItemBase<TItem, TView>
{
    /// <summary>
    /// With no selected item, nothing is refreshed.
    /// </summary>
    public override void Refresh() => SelectedItem?.Refresh(CancellationToken.None);

    /// <summary>
    /// Defaults to a case-insensitive search of the children already loaded.
    /// </summary>
    public TItem SearchItem(string path, TItem item) =>
        SearchItem(path, item, false, StringComparison.OrdinalIgnoreCase, CancellationToken.None);

    /// <summary>
    /// Returns the item, or a descendant whose Path equals path under comparisonType, or null. Only
    /// children whose path is a prefix of the target are searched further; a sibling that merely
    /// shares a text prefix may be tried too, and a null result there lets the loop continue. With
    /// deepSearch, a collapsed item is refreshed first so its children exist. Cancellation returns
    /// null.
    /// </summary>
    public TItem SearchItem(string path, TItem item, bool deepSearch, StringComparison comparisonType,
        CancellationToken cancellationToken)
    {
        if (!string.IsNullOrEmpty(path) && item != null)
        {
            if (string.Compare(path, item.Path, comparisonType) == 0)
                return item;
            if (deepSearch && !item.IsExpanded)
                item.Refresh(cancellationToken);
            if (item.Children.Count > 0)
                for (var i = 0; i < item.Children.Count; i++)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return null;
                    if (!string.IsNullOrEmpty(item.Children[i]?.Path))
                    {
                        if (string.Compare(path, item.Children[i].Path, comparisonType) == 0)
                            return item.Children[i];
                        if (path.StartsWith(item.Children[i].Path, comparisonType))
                        {
                            var found = SearchItem(path, item.Children[i], deepSearch, comparisonType, cancellationToken);
                            if (found != null)
                                return found;
                        }
                    }
                }
        }

        return null;
    }
}
