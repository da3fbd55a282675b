/*
 * Lets a NoAnimation attached property hide a ProgressBar's template parts named Animation and
 * PART_GlowRect. Setting it to true hides them on load, or at once if the bar is already loaded,
 * and setting it to false on a loaded bar shows them again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SharedUI.SoldeVik.Behaviors;

public sealed class ProgressBarAttach
{
	public static readonly DependencyProperty NoAnimationProperty = DependencyProperty.RegisterAttached("NoAnimation", typeof(bool), typeof(ProgressBarAttach), new UIPropertyMetadata(false, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
	{
		if (s is ProgressBar target)
		{
			if (e.NewValue is true)
			{
				target.Loaded += Loaded;
				if (target.IsLoaded)
				{
					// A direct call covers bars that have already raised Loaded; Source is set to
					// the bar because the handler reads Source, not sender.
					Loaded(target, new RoutedEventArgs(FrameworkElement.LoadedEvent, target));
				}
				return;
			}
			if (target.IsLoaded)
			{
				// Parts missing from the template are skipped, and both parts are set to Visible
				// rather than back to any earlier value.
				if (target.Template.FindName("Animation", target) is FrameworkElement frameworkElement)
				{
					frameworkElement.Visibility = Visibility.Visible;
				}
				if (target.Template.FindName("PART_GlowRect", target) is FrameworkElement frameworkElement2)
				{
					frameworkElement2.Visibility = Visibility.Visible;
				}
			}
		}
	}));
	
	public static bool GetNoAnimation(DependencyObject target)
	{
		if (target == null)
		{
			throw new ArgumentNullException("target");
		}
		return (bool)target.GetValue(NoAnimationProperty);
	}

	public static void SetNoAnimation(DependencyObject target, bool value)
	{
		if (target == null)
		{
			throw new ArgumentNullException("target");
		}
		target.SetValue(NoAnimationProperty, value);
	}

	private static void Loaded(object sender, RoutedEventArgs e)
	{
		if (e.Source is ProgressBar progressBar)
		{
			if (progressBar.Template.FindName("Animation", progressBar) is FrameworkElement frameworkElement)
			{
				frameworkElement.Visibility = Visibility.Collapsed;
			}
			if (progressBar.Template.FindName("PART_GlowRect", progressBar) is FrameworkElement frameworkElement2)
			{
				frameworkElement2.Visibility = Visibility.Collapsed;
			}
			// Unsubscribing here makes the hiding run once for each time the value is set to true.
			progressBar.Loaded -= Loaded;
		}
	}
}
