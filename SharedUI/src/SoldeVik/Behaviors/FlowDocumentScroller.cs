/*
 * Extends the flow document scroll viewer with an AutoScroll attached property that scrolls its
 * inner ScrollViewer to the end whenever the value changes to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SharedUI.SoldeVik.Behaviors;

public class FlowDocumentScroller : FlowDocumentScrollViewer
{
	public static readonly DependencyProperty AutoScrollProperty = DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(FlowDocumentScroller), new UIPropertyMetadata(false, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
	{
		// Nothing happens for false, for other element types, or before the template yields a
		// ScrollViewer.
		if (s is FlowDocumentScroller { ScrollViewer: { } scrollViewer } && e.NewValue is true)
		{
			scrollViewer.ScrollToEnd();
		}
	}));
	
	private ScrollViewer _scrollViewer;

	/// <summary>
	/// A null search result is not kept, so the lookup is retried on each access until a
	/// ScrollViewer is found.
	/// </summary>
	public ScrollViewer ScrollViewer => _scrollViewer ??= BehaviorHelper.GetVisualChild<ScrollViewer>(this);
	
	public static bool GetAutoScroll(DependencyObject target)
	{
		if (target == null)
		{
			throw new ArgumentNullException("target");
		}
		return (bool)target.GetValue(AutoScrollProperty);
	}

	public static void SetAutoScroll(DependencyObject target, bool value)
	{
		if (target == null)
		{
			throw new ArgumentNullException("target");
		}
		target.SetValue(AutoScrollProperty, value);
	}
	
}
