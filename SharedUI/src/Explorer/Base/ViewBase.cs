/*
 * Base view model for an explorer pane. It holds the visible Elements, the selected item and the
 * busy flag, and exposes the commands the UI binds to. It captures the synchronization context of
 * the thread that constructs it and registers ElementsSyncObject with WPF, so Elements can be
 * filled from other threads under that lock. Keyboard input goes through IOnKeyDown, which handles
 * renaming the selected item with F2, Enter and Escape and otherwise maps Delete to the subclass's
 * IDelete. Copy, cut, paste, create, delete, drop, properties and refresh are left to subclasses;
 * the path-only Refresh passes a null callback to the two-argument overload.
 */
using SharedUI.Base;
using SharedUI.Internal;
using SharedUI.SoldeVik;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace SharedUI.Explorer.Base
{
    /// <summary>
    /// Provides a class for explorer treeview and filelisting.
    /// </summary>
    public abstract class ViewBase<TView, TItem> : INotify where TView : ViewBase<TView, TItem> where TItem : ItemBase<TItem, TView>
    {
        #region Fields (6)

        /// <summary>
        /// Indicates if explorer is busy.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Selected item.
        /// </summary>
        private TItem? _selectedItem;

        /// <summary>
        /// <see cref="OnDragEnter"/> method command.
        /// </summary>
        private ICommand? _iOnDragEnter;
        /// <summary>
        /// <see cref="OnDragLeave"/> method command.
        /// </summary>
        private ICommand? _iOnDragLeave;
        /// <summary>
        /// <see cref="OnKeyDown"/> method command.
        /// </summary>
        private ICommand? _iOnKeyDown;
        /// <summary>
        /// <see cref="Refresh()"/> method command.
        /// </summary>
        private ICommand? _iRefresh;
        #endregion Fields

        #region Properties (10)

        /// <summary>
        /// Copies selected items to other place.
        /// </summary>
        public abstract ICommand ICopy { get; }
        /// <summary>
        /// Creates an item (file, directory, symlink or txt).
        /// </summary>
        public abstract ICommand ICreate { get; }
        /// <summary>
        /// Cut selected items to other place.
        /// </summary>
        public abstract ICommand ICut { get; }
        /// <summary>
        /// Deletes selected items.
        /// </summary>
        public abstract ICommand IDelete { get; }
        /// <summary>
        /// Method on drop command.
        /// </summary>
        public abstract ICommand IOnDrop { get; }
        /// <summary>
        /// Pastes selected items to other place.
        /// </summary>
        public abstract ICommand IPaste { get; }
        /// <summary>
        ///Shows properties window.
        /// </summary>
        public abstract ICommand IProperties { get; }

        /// <summary>
        /// Lock that code changing Elements off the UI thread must hold; the constructor registers
        /// it with WPF binding for that collection.
        /// </summary>
        protected object ElementsSyncObject { get; } = new object();
        /// <summary>
        /// Visible elements collection.
        /// </summary>
        public ObservableCollection<TItem> Elements { get; } = new ObservableCollection<TItem>();
        /// <summary>
        /// Indicates if explorer is busy.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            // Raises the change notification only when the value actually changes.
            protected set { if (_isBusy != value) { _isBusy = value; OnPropertyChanged(); } }
        }
        /// <summary>
        /// Selected item.
        /// </summary>
        public virtual TItem? SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Assigning null clears the selection without touching the previous item's
                // IsSelected.
                if (_selectedItem! != value!)
                {
                    _selectedItem = value;
                    // A null value makes the expression null, which becomes false; a non-null item
                    // that is not yet selected gets IsSelected set to true, so the item and the
                    // view agree.
                    if (!value?.IsSelected ?? false)
                        _selectedItem!.IsSelected = true;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Context of the thread that created the view; items use it to run collection setup on
        /// that thread.
        /// </summary>
        public SynchronizationContext SynchronizationContext { get; }
        #endregion Properties

        #region Constructors (1)

        /// <summary>
        /// Creates a new instance of ViewBase and returns that instance.
        /// </summary>
        protected ViewBase()
        {
            // The view must be constructed on a thread that has a current synchronization context,
            // such as the WPF UI thread, because the next line calls Send on it.
            SynchronizationContext = SynchronizationContext.Current!;
            SynchronizationContext.Send(x => BindingOperations.EnableCollectionSynchronization(Elements!, ElementsSyncObject), null);
        }

        #endregion Constructors

        #region Commands (4)

        /// <summary>
        /// Method on drag enter command.
        /// </summary>
        public virtual ICommand IOnDragEnter
        {
            // Empty default handler that derived views override, as the tree items do.
            get { return _iOnDragEnter ?? (_iOnDragEnter = new UICommand<DragEventArgs>(p => { })); }
        }
        /// <summary>
        /// Method on drag leave command.
        /// </summary>
        public virtual ICommand IOnDragLeave
        {
            get { return _iOnDragLeave ?? (_iOnDragLeave = new UICommand<DragEventArgs>(p => { })); }
        }
        /// <summary>
        /// Method on key down command.
        /// </summary>
        public virtual ICommand IOnKeyDown
        {
            get
            {
                return _iOnKeyDown ?? (_iOnKeyDown = new UICommand<KeyEventArgs>(p =>
                {
                    // Events that an earlier handler already marked as handled are ignored, so a
                    // rename editor that consumes a key does not trigger these actions.
                    if (p!.Handled) return;

                    if (SelectedItem != null)
                    {
                        // While renaming, only Enter and Escape are acted on, and every key
                        // returns early; this keeps Delete from removing files while the user is
                        // editing the name.
                        if (SelectedItem.IsRename)
                        {
                            if (p.Key == Key.Enter)
                            {
                                // RenameSave reports failure by returning false, which shows a
                                // localized error box; the event is marked handled either way.
                                if (!SelectedItem.RenameSave())
                                    MessageBox.Show(Helper.GetString("error_rename_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);

                                p.Handled = true;
                                return;
                            }
                            else if(p.Key == Key.Escape)
                            {
                                // Escape leaves rename mode without saving.
                                SelectedItem.IsRename = false;
                                p.Handled = true;
                            }

                            return;
                        }
                        else if (p.Key == Key.F2)
                        {
                            // F2 starts renaming the selected item; without a selection, F2 falls
                            // through and does nothing.
                            SelectedItem.IsRename = true;
                            p.Handled = true;
                            return;
                        }
                    }

                    // Delete runs the subclass's IDelete with a null parameter, even when no item
                    // is selected.
                    if (p.Key == Key.Delete)
                    {
                        IDelete!.Execute(null);
                        p.Handled = true;
                    }
                }));
            }
        }
        /// <summary>
        /// Refresh method command.
        /// </summary>
        public virtual ICommand IRefresh
        {
            get
            {
                // The command ignores its parameter and calls the parameterless Refresh.
                return _iRefresh ?? (_iRefresh = new UICommand(p => Refresh()));
            }
        }

        #endregion Commands

        #region Methods (3)

        /// <summary>
        /// Refresh explorer.
        /// </summary>
        public virtual void Refresh(string path)
        {
            // Passing a null callback means no follow-up action runs after the refresh.
            Refresh(path, null);
        }
        /// <summary>
        /// Refresh explorer.
        /// </summary>
        public abstract void Refresh();


        /// <summary>
        /// Refresh explorer at location path with callback.
        /// </summary>
        /// <param name="path">Path to refresh.</param>
        /// <param name="callback">Callback.</param>
        public abstract void Refresh(string path, Action<CancellationToken>? callback);
        #endregion Methods
    }
}
