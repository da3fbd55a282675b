/*
 * Attached properties for single selectable items (DataGridCell, DataGridRow and ListBoxItem),
 * each hooking the item's Selected or Unselected routed event. BringIntoView scrolls a selected
 * item into view with some margin around it. Selected and Unselected forward the event to a bound
 * ICommand, with the event args as the parameter. Handlers branch on e.Source, the element that
 * raised the event, and act on or read the command from that element. Other element types ignore
 * these properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SharedUI.SoldeVik.Behaviors;
public sealed class SelectorItemAttach
{
    /// <summary>
    /// Only a change between false and true attaches or detaches the handler, which keeps one
    /// BringIntoView subscription per item.
    /// </summary>
    public static readonly DependencyProperty BringIntoViewProperty = DependencyProperty.RegisterAttached("BringIntoView", typeof(bool), typeof(SelectorItemAttach), new UIPropertyMetadata(false, (s, e) =>
    {
        if ((bool)e.NewValue != (bool)e.OldValue)
        {
            if (s is DataGridCell dataGridCell)
            {
                if ((bool)e.NewValue)
                    dataGridCell.Selected += BringIntoView;
                else
                    dataGridCell.Selected -= BringIntoView;
            }
            else if (s is DataGridRow dataGridRow)
            {
                if ((bool)e.NewValue)
                    dataGridRow.Selected += BringIntoView;
                else
                    dataGridRow.Selected -= BringIntoView;
            }
            else if (s is ListBoxItem listBoxItem)
            {
                if ((bool)e.NewValue)
                    listBoxItem.Selected += BringIntoView;
                else
                    listBoxItem.Selected -= BringIntoView;
            }
        }
    }));
    /// <summary>
    /// The rectangle is in the item's own coordinates. It starts one item height above the item and
    /// is 2.5 heights tall, so a row 20 high asks for y -20 to 30: one row above, the row itself,
    /// and half a row below. Because Selected bubbles, a cell's event that reaches a row handler
    /// has the cell as e.Source, and the cell is what gets scrolled.
    /// </summary>
    private static void BringIntoView(object? sender, RoutedEventArgs e)
    {
        if (e.Source is DataGridCell dataGridCell)
            dataGridCell.BringIntoView(new Rect(0, dataGridCell.ActualHeight * -1, dataGridCell.ActualWidth, dataGridCell.ActualHeight * 2.5));
        else if (e.Source is DataGridRow dataGridRow)
            dataGridRow.BringIntoView(new Rect(0, dataGridRow.ActualHeight * -1, dataGridRow.ActualWidth, dataGridRow.ActualHeight * 2.5));
        else if (e.Source is ListBoxItem listBoxItem)
            listBoxItem.BringIntoView(new Rect(0, listBoxItem.ActualHeight * -1, listBoxItem.ActualWidth, listBoxItem.ActualHeight * 2.5));
    }
    /// <summary>
    /// A null target throws ArgumentNullException. The value is read from the dependency property
    /// store, with false as the default.
    /// </summary>
    public static bool GetBringIntoView(DependencyObject? target)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        return (bool)target.GetValue(BringIntoViewProperty);
    }
    public static void SetBringIntoView(DependencyObject? target, bool value)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        target.SetValue(BringIntoViewProperty, value);
    }

    /// <summary>
    /// Each change first removes the handler and adds it back only for an ICommand value.
    /// Reassigning never duplicates the handler, and null leaves it detached.
    /// </summary>
    public static readonly DependencyProperty SelectedProperty = DependencyProperty.RegisterAttached("Selected", typeof(ICommand), typeof(SelectorItemAttach), new PropertyMetadata(null, (s, e) =>
    {
        if (s is DataGridCell dataGridCell)
        {
            dataGridCell.Selected -= Selected;
            if (e.NewValue is ICommand)
                dataGridCell.Selected += Selected;
        }
        else if (s is DataGridRow dataGridRow)
        {
            dataGridRow.Selected -= Selected;
            if (e.NewValue is ICommand)
                dataGridRow.Selected += Selected;
        }
        else if (s is ListBoxItem listBoxItem)
        {
            listBoxItem.Selected -= Selected;
            if (e.NewValue is ICommand)
                listBoxItem.Selected += Selected;
        }
    }));
    /// <summary>
    /// The command is read from e.Source. If the raising element has no command, GetSelected
    /// returns null and nothing runs. CanExecute is not consulted.
    /// </summary>
    private static void Selected(object? sender, RoutedEventArgs e)
    {
        if (e.Source is DataGridCell dataGridCell)
            GetSelected(dataGridCell)?.Execute(e);
        else if (e.Source is DataGridRow dataGridRow)
            GetSelected(dataGridRow)?.Execute(e);
        else if (e.Source is ListBoxItem listBoxItem)
            GetSelected(listBoxItem)?.Execute(e);
    }
    public static ICommand GetSelected(DependencyObject? target)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        return (ICommand)target.GetValue(SelectedProperty);
    }
    public static void SetSelected(DependencyObject? target, ICommand value)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        target.SetValue(SelectedProperty, value);
    }

    /// <summary>
    /// Uses the same remove-then-add pattern as Selected, applied to the Unselected event.
    /// </summary>
    public static readonly DependencyProperty UnselectedProperty = DependencyProperty.RegisterAttached("Unselected", typeof(ICommand), typeof(SelectorItemAttach), new PropertyMetadata(null, (s, e) =>
    {
        if (s is DataGridCell dataGridCell)
        {
            dataGridCell.Unselected -= Unselected;
            if (e.NewValue is ICommand)
                dataGridCell.Unselected += Unselected;
        }
        else if (s is DataGridRow dataGridRow)
        {
            dataGridRow.Unselected -= Unselected;
            if (e.NewValue is ICommand)
                dataGridRow.Unselected += Unselected;
        }
        else if (s is ListBoxItem listBoxItem)
        {
            listBoxItem.Unselected -= Unselected;
            if (e.NewValue is ICommand)
                listBoxItem.Unselected += Unselected;
        }
    }));
    /// <summary>
    /// Runs the Unselected command of the element that lost selection, passing the RoutedEventArgs
    /// as the parameter. An element without a command is skipped.
    /// </summary>
    private static void Unselected(object? sender, RoutedEventArgs e)
    {
        if (e.Source is DataGridCell dataGridCell)
            GetUnselected(dataGridCell)?.Execute(e);
        else if (e.Source is DataGridRow dataGridRow)
            GetUnselected(dataGridRow)?.Execute(e);
        else if (e.Source is ListBoxItem listBoxItem)
            GetUnselected(listBoxItem)?.Execute(e);
    }
    public static ICommand GetUnselected(DependencyObject? target)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        return (ICommand)target.GetValue(UnselectedProperty);
    }
    public static void SetUnselected(DependencyObject? target, ICommand value)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        target.SetValue(UnselectedProperty, value);
    }
}
