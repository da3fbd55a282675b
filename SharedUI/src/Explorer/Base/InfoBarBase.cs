/*
 * Keeps the summary data for a list view's info bar. It listens to the view's SelectionChanged
 * event and rebuilds the icons, name, timestamps and total size from the selected items. NotifyUI
 * then raises change notifications for all of them at once. UpdateLocation clears the same data
 * when the location changes and takes a new icon from the path overload of GetIcon, which derived
 * classes supply. Elements, Files and Folders are read live from the list view.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SharedUI.Base;
using SharedUI.Internal;
using SharedUI.Tools;

namespace SharedUI.Explorer.Base;

[Bindable(true)]
public abstract class InfoBarBase<TView, TItem> : INotify
    where TView : ListViewBase<TView, TItem> where TItem : ListViewItemBase<TItem, TView>
{
    private readonly TView _listView;

    protected InfoBarBase(TView listView)
    {
        // A null view throws before the handler is attached, so _listView is never null
        // afterwards.
        _listView = listView ?? throw ExFactory.ArgumentNull(nameof(listView), typeof(TView));
        _listView.SelectionChanged += OnSelectionChanged;
    }

    public ObservableCollection<Image> Icons { get; } = new();
    public bool IsItem => _listView.SelectedItems.Count > 0;
    public DateTime? CreationTime { get; protected set; }
    public string Name { get; protected set; }
    public long Size { get; protected set; }
    public DateTime? LastAccessTime { get; protected set; }
    public DateTime? LastWriteTime { get; protected set; }
    public BitmapSource LocationIcon { get; protected set; }

    public int Elements => _listView.Elements.Count;

    public int Files => _listView.FilesCount;

    public int Folders => _listView.FoldersCount;

    public void UpdateLocation(string path)
    {
        Size = 0;
        Icons.Clear();
        Name = string.Empty;
        LastWriteTime = LastAccessTime = CreationTime = null;
        LocationIcon = GetIcon(path);
        NotifyUI();
    }

    protected virtual void NotifyUI()
    {
        OnPropertyChanged(nameof(IsItem));
        OnPropertyChanged(nameof(CreationTime));
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Size));
        OnPropertyChanged(nameof(LastAccessTime));
        OnPropertyChanged(nameof(LastWriteTime));
        OnPropertyChanged(nameof(LocationIcon));
        OnPropertyChanged(nameof(Elements));
        OnPropertyChanged(nameof(Files));
        OnPropertyChanged(nameof(Folders));
    }

    /// <summary>
    /// Fields are reset first so that a smaller or empty selection leaves no values from the
    /// previous one. With an empty selection NotifyUI still runs, so bindings see the cleared
    /// values and IsItem false.
    /// </summary>
    private void OnSelectionChanged(object sender, EventArgs e)
    {
        Size = 0;
        Icons.Clear();
        Name = string.Empty;
        LastWriteTime = LastAccessTime = CreationTime = null;

        var items = _listView.SelectedItems.ToList();

        if (items.Count > 0)
            for (var i = 0; i < items.Count; i++)
            {
                // One 36 by 36 image is added per selected item, built from the item's type and
                // path.
                Icons.Add(new Image
                {
                    Width = 36,
                    Height = 36,
                    Source = GetIcon(items[i].ID, items[i].Path, false)
                });
                // The first item supplies Name and timestamps. Every later item overwrites Name
                // with the count, so the timestamps stay those of the first item. Example: three
                // selected files give Name "3 " followed by the Helper.GetString text.
                if (i > 0)
                {
                    Name = $"{items.Count} {Helper.GetString("explorer_listviewinfobar_selected")}";
                }
                else
                {
                    Name = items[i].Name;
                    // Drives and mount points leave the three timestamps null.
                    if (items[i].ID != ElementType.Drive && items[i].ID != ElementType.Mount)
                    {
                        CreationTime = items[i].CreationTime;
                        LastAccessTime = items[i].LastAccessTime;
                        LastWriteTime = items[i].LastWriteTime;
                    }
                }

                // Only positive sizes are added: items sized 10, -1 and 5 give Size 15.
                Size += items[i].Size > 0 ? items[i].Size : 0;
            }

        NotifyUI();
    }

    protected abstract BitmapSource GetIcon(string path);
    protected abstract BitmapSource GetIcon(ElementType type, string path, bool small);
}
