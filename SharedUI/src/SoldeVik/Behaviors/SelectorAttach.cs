/*
 * Attached properties for Selector controls. ScrollOnNewItem keeps one ObserveSelector per
 * selector in a shared static dictionary, and that observer scrolls to and selects items as they
 * are added to an observable ItemsSource. Loaded creates or replaces the observer, and an
 * ItemsSource change rebuilds it only while the selector is loaded. Unloaded, or turning the
 * property off, disposes the observer and removes it. SelectionChanged forwards the selector's
 * SelectionChanged event to a bound ICommand, passing the event args as the command parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SharedUI.SoldeVik.Behaviors;
public sealed class SelectorAttach
{
    /// <summary>
    /// Holds at most one observer per selector. Every path that removes or replaces an entry
    /// disposes it first, which detaches its CollectionChanged handler.
    /// </summary>
    private static readonly Dictionary<Selector, ObserveSelector> ObservedSelectors = new();
    public static readonly DependencyProperty ScrollOnNewItemProperty = DependencyProperty.RegisterAttached("ScrollOnNewItem", typeof(bool), typeof(SelectorAttach), new UIPropertyMetadata(false, (s, e) =>
    {
        // Handlers are hooked or unhooked only on a real flip between false and true, so they are
        // not attached twice.
        if ((bool)e.NewValue != (bool)e.OldValue)
        {
            if (s is Selector selector)
            {
                if ((bool)e.NewValue)
                {
                    selector.Loaded += Selector_Loaded;
                    selector.Unloaded += Selector_Unloaded;
                    // ItemsSource has no CLR change event, so a property descriptor value-changed
                    // hook rebuilds the observer when the source is swapped. Setting true on a
                    // selector that is already loaded creates no observer until the next Loaded or
                    // ItemsSource change.
                    System.ComponentModel.TypeDescriptor.GetProperties(selector)["ItemsSource"].AddValueChanged(selector, Selector_ItemsSourceChanged);
                }
                else
                {
                    selector.Loaded -= Selector_Loaded;
                    selector.Unloaded -= Selector_Unloaded;
                    System.ComponentModel.TypeDescriptor.GetProperties(selector)["ItemsSource"].RemoveValueChanged(selector, Selector_ItemsSourceChanged);
                    // Turning the property off also drops any live observer, so the old collection
                    // stops driving selection.
                    if (ObservedSelectors.ContainsKey(selector))
                    {
                        ObservedSelectors[selector].Dispose();
                        ObservedSelectors.Remove(selector);
                    }
                }
            }
        }
    }));
    /// <summary>
    /// Example: swapping the source from collection A to B while loaded disposes A's observer and
    /// subscribes a new one to B. If the selector is not loaded, only the old observer is dropped
    /// and Loaded builds the next one.
    /// </summary>
    private static void Selector_ItemsSourceChanged(object? sender, EventArgs e)
    {
        if (sender is Selector selector)
        {
            if (ObservedSelectors.ContainsKey(selector))
            {
                ObservedSelectors[selector].Dispose();
                ObservedSelectors.Remove(selector);
            }

            if (selector.IsLoaded)
            {
                var observer = new ObserveSelector(selector);
                ObservedSelectors[selector] = observer;
            }
        }
    }
    /// <summary>
    /// Unloading releases the observer and its dictionary entry. A later Loaded creates a fresh
    /// one.
    /// </summary>
    private static void Selector_Unloaded(object? sender, RoutedEventArgs e)
    {
        if (sender is Selector selector)
            if (ObservedSelectors.ContainsKey(selector))
            {
                ObservedSelectors[selector].Dispose();
                ObservedSelectors.Remove(selector);
            }
    }
    /// <summary>
    /// Disposes any previous observer before replacing it, so a control that is loaded again does
    /// not end up with two CollectionChanged handlers.
    /// </summary>
    private static void Selector_Loaded(object? sender, RoutedEventArgs e)
    {
        if (sender is Selector selector)
            if (selector.Items != null)
            {
                if (ObservedSelectors.ContainsKey(selector))
                    ObservedSelectors[selector].Dispose();
                ObservedSelectors[selector] = new(selector);
            }
    }

    public static bool GetScrollOnNewItem(DependencyObject? target)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        return (bool)target.GetValue(ScrollOnNewItemProperty);
    }

    public static void SetScrollOnNewItem(DependencyObject? target, bool value)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        target.SetValue(ScrollOnNewItemProperty, value);
    }

    /// <summary>
    /// The handler is removed before it is added, so assigning a second command leaves one
    /// subscription. A null or non-command value only unsubscribes.
    /// </summary>
    public static readonly DependencyProperty SelectionChangedProperty = DependencyProperty.RegisterAttached("SelectionChanged", typeof(ICommand), typeof(SelectorAttach), new PropertyMetadata(null, (s, e) =>
    {
        if (s is Selector selector)
        {
            if (e.NewValue is ICommand)
            {
                selector.SelectionChanged -= SelectionChanged;
                selector.SelectionChanged += SelectionChanged;
            }
            else
                selector.SelectionChanged -= SelectionChanged;
        }
    }));
    public static ICommand GetSelectionChanged(DependencyObject? target)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        return (ICommand)target.GetValue(SelectionChangedProperty);
    }

    public static void SetSelectionChanged(DependencyObject? target, ICommand value)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        target.SetValue(SelectionChangedProperty, value);
    }
    /// <summary>
    /// Reads the command at event time, so the latest assigned command runs with the
    /// SelectionChangedEventArgs as its parameter. CanExecute is not checked.
    /// </summary>
    private static void SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is Selector selector)
            GetSelectionChanged(selector)?.Execute(e);
    }

    /// <summary>
    /// Binds to the ItemsSource captured at construction, so a later source change needs a new
    /// instance. Sources that do not implement INotifyCollectionChanged are left unobserved.
    /// </summary>
    private sealed class ObserveSelector : IDisposable
    {
        private bool _disposed;
        private readonly Selector _selector;
        private readonly System.Collections.Specialized.INotifyCollectionChanged? _incc;
        public ObserveSelector(Selector listBox)
        {
            _selector = listBox;
            _incc = listBox.ItemsSource as System.Collections.Specialized.INotifyCollectionChanged;
            if (_incc != null)
                _incc.CollectionChanged += CollectionChanged;
        }

        private void CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Reacts only to Add actions and uses only the first of NewItems. Adding three items
            // in one batch scrolls to and selects the first of them. A ComboBox gets no
            // ScrollIntoView call; its item is only selected.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                if (_selector is ComboBox comboBox)
                    comboBox.SelectedItem = e.NewItems![0];
                else if (_selector is DataGrid dataGrid)
                    dataGrid.ScrollIntoView(e.NewItems![0]);
                else if (_selector is ListBox listBox)
                    listBox.ScrollIntoView(e.NewItems![0]);
                _selector.SelectedItem = e.NewItems![0];
            }
        }

        /// <summary>
        /// The _disposed flag makes every call after the first do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                if (_incc != null)
                    _incc.CollectionChanged -= CollectionChanged;
                _disposed = true;
            }
        }
    }
}
