/*
 * Routes a ScrollViewer's ScrollChanged event to an attached ICommand and executes it with the
 * ScrollChangedEventArgs as its parameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SharedUI.SoldeVik.Behaviors;

public sealed class ScrollAttach
{
	public static readonly DependencyProperty ScrollChangedProperty = DependencyProperty.RegisterAttached("ScrollChanged", typeof(ICommand), typeof(ScrollAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
	{
		// On other element types the value is stored, but no handler is added.
		if (s is ScrollViewer scrollViewer)
		{
			if (e.NewValue != null)
			{
				// Removing first keeps a single subscription when one command replaces another;
				// the handler reads the current command at event time.
				scrollViewer.ScrollChanged -= ScrollChanged;
				scrollViewer.ScrollChanged += ScrollChanged;
			}
			else
			{
				scrollViewer.ScrollChanged -= ScrollChanged;
			}
		}
	}));

	public static ICommand GetScrollChanged(DependencyObject target)
	{
		if (target == null)
		{
			throw new ArgumentNullException("target");
		}
		return (ICommand)target.GetValue(ScrollChangedProperty);
	}

	public static void SetScrollChanged(DependencyObject target, ICommand value)
	{
		if (target == null)
		{
			throw new ArgumentNullException("target");
		}
		target.SetValue(ScrollChangedProperty, value);
	}

	private static void ScrollChanged(object sender, ScrollChangedEventArgs e)
	{
		if (sender is ScrollViewer target)
		{
			// CanExecute is not consulted before Execute.
			GetScrollChanged(target)?.Execute(e);
		}
	}
}
