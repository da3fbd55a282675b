/*
 * Attached properties for TextBoxBase controls. AutoScrollToLast scrolls to the end after every
 * text change. ForceOverride hooks OnForceOverride to PreviewKeyDown so it sees keys before the
 * control handles them. SelectionChanged and TextChanged forward those events to bound ICommands,
 * with the event args as the parameter. Elements that are not TextBoxBase ignore all four
 * properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SharedUI.SoldeVik.Behaviors;
public sealed partial class TextBoxAttach
{
    /// <summary>
    /// Every TextChanged, including changes made in code, calls ScrollToEnd, so the last line stays
    /// in view as text is appended.
    /// </summary>
    public static readonly DependencyProperty AutoScrollToLastProperty = DependencyProperty.RegisterAttached("AutoScrollToLast", typeof(bool), typeof(TextBoxAttach), new UIPropertyMetadata(false, (s, e) =>
    {
        if (s is TextBoxBase textbox)
        {
            if ((bool)e.NewValue)
                textbox.TextChanged += OnAutoScrollToLast;
            else
                textbox.TextChanged -= OnAutoScrollToLast;
        }
    }));
    private static void OnAutoScrollToLast(object? sender, RoutedEventArgs e)
    {
        if (sender is TextBoxBase textbox)
            textbox.ScrollToEnd();
    }
    public static bool GetAutoScrollToLast(DependencyObject? target)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        return (bool)target.GetValue(AutoScrollToLastProperty);
    }
    public static void SetAutoScrollToLast(DependencyObject? target, bool value)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        target.SetValue(AutoScrollToLastProperty, value);
    }

    /// <summary>
    /// PreviewKeyDown tunnels, so OnForceOverride runs before the text box processes the key.
    /// </summary>
    public static readonly DependencyProperty ForceOverrideProperty = DependencyProperty.RegisterAttached("ForceOverride", typeof(bool), typeof(TextBoxAttach), new PropertyMetadata(false, (s, e) =>
    {
        if (s is TextBoxBase textbox)
        {
            if ((bool)e.NewValue)
                textbox.PreviewKeyDown += OnForceOverride;
            else
                textbox.PreviewKeyDown -= OnForceOverride;
        }
    }));
    public static bool GetForceOverride(DependencyObject? target)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        return (bool)target.GetValue(ForceOverrideProperty);
    }
    public static void SetForceOverride(DependencyObject? target, bool value)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        target.SetValue(ForceOverrideProperty, value);
    }

    /// <summary>
    /// Removing the handler before adding it keeps a single subscription when one command replaces
    /// another. A null value only unsubscribes.
    /// </summary>
    public static readonly DependencyProperty SelectionChangedProperty = DependencyProperty.RegisterAttached("SelectionChanged", typeof(ICommand), typeof(TextBoxAttach), new PropertyMetadata(null, (s, e) =>
    {
        if (s is TextBoxBase textbox)
        {
            if (e.NewValue is ICommand)
            {
                textbox.SelectionChanged -= SelectionChanged;
                textbox.SelectionChanged += SelectionChanged;
            }
            else
                textbox.SelectionChanged -= SelectionChanged;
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
    /// Looks up the command from the sender at event time and passes the RoutedEventArgs as its
    /// parameter.
    /// </summary>
    private static void SelectionChanged(object? sender, RoutedEventArgs e)
    {
        if (sender is TextBoxBase textbox)
            GetSelectionChanged(textbox)?.Execute(e);
    }

    /// <summary>
    /// Uses the same remove-then-add pattern. When AutoScrollToLast is also set, both handlers run
    /// on TextChanged, each subscribed on its own.
    /// </summary>
    public static readonly DependencyProperty TextChangedProperty = DependencyProperty.RegisterAttached("TextChanged", typeof(ICommand), typeof(TextBoxAttach), new PropertyMetadata(null, (s, e) =>
    {
        if (s is TextBoxBase textbox)
        {
            if (e.NewValue is ICommand)
            {
                textbox.TextChanged -= TextChanged;
                textbox.TextChanged += TextChanged;
            }
            else
                textbox.TextChanged -= TextChanged;
        }
    }));
    public static ICommand GetTextChanged(DependencyObject? target)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        return (ICommand)target.GetValue(TextChangedProperty);
    }

    public static void SetTextChanged(DependencyObject? target, ICommand value)
    {
        if (target == null)
            throw new ArgumentNullException("target");

        target.SetValue(TextChangedProperty, value);
    }
    /// <summary>
    /// Receives the TextChangedEventArgs as RoutedEventArgs and passes them on as the command
    /// parameter. CanExecute is not checked.
    /// </summary>
    private static void TextChanged(object? sender, RoutedEventArgs e)
    {
        if (sender is TextBoxBase textbox)
            GetTextChanged(textbox)?.Execute(e);
    }
}
