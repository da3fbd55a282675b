/*
 * Attached SelectedItemChanged property that forwards a TreeView's SelectedItemChanged event to a
 * bound ICommand, passing the event args, which carry the old and new values, as the command
 * parameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SharedUI.SoldeVik.Behaviors;
public sealed class TreeAttach
{
    /// <summary>
    /// The handler is removed before it is added, so reassigning a command keeps one subscription.
    /// A null value only detaches it.
    /// </summary>
    public static readonly DependencyProperty SelectedItemChangedProperty = DependencyProperty.RegisterAttached("SelectedItemChanged", typeof(ICommand), typeof(TreeAttach), new PropertyMetadata(null, (s, e) =>
    {
        if (s is TreeView treeView)
        {
            if (e.NewValue is ICommand)
            {
                treeView.SelectedItemChanged -= SelectedItemChanged;
                treeView.SelectedItemChanged += SelectedItemChanged;
            }
            else
                treeView.SelectedItemChanged -= SelectedItemChanged;
        }
    }));
    /// <summary>
    /// Reads the command from the sender at event time. CanExecute is not consulted.
    /// </summary>
    private static void SelectedItemChanged(object? sender, RoutedEventArgs e)
    {
        if (sender is TreeView treeview)
            GetSelectedItemChanged(treeview)?.Execute(e);
    }
    public static ICommand GetSelectedItemChanged(DependencyObject? target)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        return (ICommand)target.GetValue(SelectedItemChangedProperty);
    }
    public static void SetSelectedItemChanged(DependencyObject? target, ICommand value)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        target.SetValue(SelectedItemChangedProperty, value);
    }
}
