/*
 * Base class for folder-tree nodes that keeps each node's expanded and selected state in step with
 * its ancestors and loads children through an abstract Refresh. Expanding a node through
 * IsExpanded, or selecting it, walks up Parent with ExpandInternal so every ancestor opens.
 * Expanding also starts Refresh on the thread pool unless IsExpanding is set. Sort reorders
 * Children by CompareTo, moving entries under ChildrenSyncObject, the lock the constructor
 * registers with WPF binding. Mouse and drag commands handle renaming on a slow second click,
 * selecting on a right click, and timed expansion while dragging.
 */
using SharedUI.SoldeVik;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace SharedUI.Explorer.Base
{
    public delegate void SelectionChangedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Provides an ViewItemBase class which extend <see cref="ItemBase{TItem,TView}"/>.
    /// </summary>
    public abstract class TreeViewItemBase<TItem, TView> : ItemBase<TItem, TView>
        where TItem : TreeViewItemBase<TItem, TView> where TView : TreeViewBase<TView, TItem>
    {
        #region Fields (8)

        /// <summary>
        /// Indicates if item is expanded.
        /// </summary>
        private bool _isExpanded;
        /// <summary>
        /// Indicates if item is expanding.
        /// </summary>
        private bool _isExpanding;
        /// <summary>
        /// Lower timespan to detect whether item is double clicked.
        /// </summary>
        private long _cTMin;
        /// <summary>
        /// High timespan to detect whether item is double clicked.
        /// </summary>
        private long _cTMax;

        /// <summary>
        /// <see cref="OnDragEnter"/> method command.
        /// </summary>
        private ICommand? _iOnDragEnter;
        /// <summary>
        /// <see cref="OnMouseLeftButtonDown"/> method command.
        /// </summary>
        private ICommand? _iOnMouseLeftButtonDown;
        /// <summary>
        /// <see cref="OnMouseRightButtonDown"/> method command.
        /// </summary>
        private ICommand? _iOnMouseRightButtonDown;

        /// <summary>
        /// Last element timespan event, to detect hover on dragged files.
        /// </summary>
        private long _lET = DateTime.Now.ToBinary();

        /// <summary>
        /// Lock object for IsExpanding, so that flag can be read and written from the UI thread and
        /// from the task that IsExpanded starts.
        /// </summary>
        private readonly object syncExpanding = new object();
        #endregion Fields

        #region Properties (4)

        /// <summary>
        /// To sync the childrens collection between threads.
        /// </summary>
        protected object ChildrenSyncObject { get; } = new object();
        /// <summary>
        /// Items children.
        /// </summary>
        public ObservableCollection<TItem> Children { get; } = new ObservableCollection<TItem>() { null! };
        /// <summary>
        /// While this is true, setting IsExpanded to true does not start another Refresh task.
        /// </summary>
        protected bool IsExpanding
        {
            get
            {
                lock (syncExpanding) { return _isExpanding; }
            }
            set
            {
                lock (syncExpanding) { _isExpanding = value; }
            }
        }
        /// <summary>
        /// Indicates if item is expanded.
        /// </summary>
        public virtual bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    // The assignment is inside the condition, so only a change to true expands
                    // ancestors and refreshes; collapsing just raises the change notification.
                    if (_isExpanded = value)
                    {
                        ((TreeViewItemBase<TItem, TView>)Parent)?.ExpandInternal();
                        // Refresh runs on the default thread pool scheduler with no cancellation,
                        // so the setter returns at once; DenyChildAttach keeps the task from
                        // attaching to any task that is running the setter.
                        if (!IsExpanding) Task.Factory.StartNew(() => Refresh(CancellationToken.None), CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
                    }

                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Indicates if item is selected.
        /// </summary>
        public override bool IsSelected
        {
            get { return base.IsSelected; }
            set
            {
                // Selecting expands every ancestor through ExpandInternal, which sets their flag
                // without starting Refresh, so the selected node becomes reachable in the tree.
                if ((base.IsSelected = value))
                {
                    ((TreeViewItemBase<TItem, TView>)Parent)?.ExpandInternal();
                }
            }
        }
        /// <summary>
        /// Item parent.
        /// </summary>
        public TItem? Parent { get; protected set; }

        #endregion Properties

        #region Constructors (1)

        /// <summary>
        /// Creates a new instance of ViewItemBase class and returns that instance.
        /// </summary>
        /// <param name="rootModel"><see cref="TreeViewBase{TView,TItem}"/> object which called the item.</param>
        protected TreeViewItemBase(TView rootModel) : base(rootModel)
        {
            // Runs through the synchronization context so the collection lock is registered on
            // that context's thread; after that, WPF bindings read Children under
            // ChildrenSyncObject while other threads change it.
            SynchronizationContext.Send(x => BindingOperations.EnableCollectionSynchronization(Children!, ChildrenSyncObject), null);
        }

        #endregion Constructors

        #region Commands (3)

        /// <summary>
        /// Expand <see cref="TreeView"/> item command.
        /// </summary>
        public override ICommand IOnDragEnter
        {
            // Only a drag over the expander toggle counts, and it flips IsExpanded at most once
            // every 1500 ms; for example, a drag that stays over the toggle for 4 s toggles it at
            // 0, 1.5 and 3 s.
            get { return _iOnDragEnter ?? (_iOnDragEnter = new UICommand<DragEventArgs>(p => { base.IOnDragEnter.Execute(p); if (p!.Source is ToggleButton) { DateTime dt = DateTime.Now; if (dt.ToBinary() > _lET)/* Filter */{ _lET = DateTime.Now.AddMilliseconds(1500).ToBinary(); IsExpanded = !IsExpanded; } } })); }
        }
        /// <summary>
        /// Method on mouse down command.
        /// </summary>
        public override ICommand IOnMouseLeftButtonDown
        {
            get
            {
                return _iOnMouseLeftButtonDown ?? (_iOnMouseLeftButtonDown = new UICommand<MouseButtonEventArgs>(p =>
                {
                    DragStartPoint = p!.GetPosition(null);
                    if (IsSelected && !IsRename && !(p.Source is ToggleButton))
                    {
                        // Starts a new timing window on the first click, or when the click comes
                        // after the window ends; with a 500 ms double-click time and a click at T,
                        // the window is T+500 to T+1000.
                        if ((_cTMin == 0 && _cTMax == 0) || p.Timestamp > (_cTMax))
                        {
                            _cTMin = p.Timestamp + System.Windows.Forms.SystemInformation.DoubleClickTime;
                            _cTMax = p.Timestamp + (System.Windows.Forms.SystemInformation.DoubleClickTime * 2);
                        }

                        // A second click at T+700 is inside the window and starts renaming; one at
                        // T+300 is too fast and does nothing, and one at T+1200 opens a new
                        // window.
                        if (p.Timestamp > _cTMin && p.Timestamp < _cTMax)
                        {
                            IsRename = true;

                            // Clearing both bounds means the next click starts a fresh window
                            // rather than counting toward this one.
                            _cTMin = 0;
                            _cTMax = 0;
                        }
                    }
                }));
            }
        }
        /// <summary>
        /// Method on mouse right button down command.
        /// </summary>
        public ICommand IOnMouseRightButtonDown
        {
            // A right click only selects the item, which through IsSelected also expands its
            // ancestors.
            get { return _iOnMouseRightButtonDown ?? (_iOnMouseRightButtonDown = new UICommand<MouseButtonEventArgs>(p => IsSelected = true)); }
        }

        #endregion Commands

        #region Methods (8)

        /// <summary>
        /// Expand the <see cref="TreeView">TreeView's</see> item.
        /// </summary>
        protected void ExpandInternal()
        {
            // Sets the backing field directly instead of going through IsExpanded, so opening
            // ancestors never starts their Refresh; recursion stops at the first ancestor that is
            // already expanded or at the root.
            if (!_isExpanded)
            {
                _isExpanded = true;
                ((TreeViewItemBase<TItem, TView>)Parent)?.ExpandInternal();
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Refresh item.
        /// </summary>
        public void Refresh() => Refresh(CancellationToken.None);

        /// <summary>
        /// Refresh item.
        /// </summary>
        public abstract void Refresh(CancellationToken cancellationToken);

        /// <summary>
        /// Sort items.
        /// </summary>
        public void Sort() => Sort(CancellationToken.None);
      
        /// <summary>
        /// Sort items.
        /// </summary>
        /// <param name="cancellationToken">Cancel action.</param>
        public void Sort(CancellationToken cancellationToken)
        {
            // Does nothing when Children is empty or its first entry is null, which is how the
            // collection starts.
            if ((Children?.Count ?? 0) == 0 || Children[0]! == null) return;
            List<TItem> l = Children.ToList()!;
            l.Sort();

            // Each sorted item is moved to its index. For example, [C,A,B] becomes [A,C,B] and
            // then [A,B,C], and C is already in place on the last pass.
            for (int i = 0; i < l.Count; i++)
            {
                if (cancellationToken.IsCancellationRequested) return;
                // The lock is taken once per move, so cancellation is checked between moves and
                // bindings see single Move notifications instead of a reset.
                lock (ChildrenSyncObject)
                {
                    int cI;

                    if ((cI = Children.IndexOf(l[i])) != i)
                        Children.Move(cI, i);
                }
            }
        }

        #endregion Methods

        public override int CompareTo(TItem? item)
        {
            // A null argument sorts before this item.
            if (item as object == null) return 1;
            int c = base.CompareTo(item);

            if (c == 0)
            {
                // Items that the base comparison ranks equal are ordered by Name, ignoring case,
                // using ordinal character comparison.
                return string.Compare(Name, item.Name, StringComparison.OrdinalIgnoreCase);
            }

            return c;
        }

        public override bool Equals(TItem item)
        {
            if (item as object == null) return false;
            // Beyond the base equality, two nodes must also match in expanding and expanded state,
            // child count and parent.
            return base.Equals(item)
                && IsExpanding == item.IsExpanding
                && Children.Count == item.Children.Count
                && IsExpanded == item.IsExpanded
                && Parent! == item.Parent!;
        }

        public override int GetHashCode() => (((((base.GetHashCode() * 263 + IsExpanding.GetHashCode()) * 263 + Children.Count.GetHashCode()) * 263 + IsExpanded.GetHashCode()) * 263) + Parent?.GetHashCode()) ?? 0;
    }
}
