/*
 * Finds the first element of type T in a visual tree by depth-first search in child order, testing
 * the start element before its children; a null start gives null.
 */
using System.Windows;
using System.Windows.Media;

namespace SharedUI.SoldeVik.Behaviors;

public sealed class BehaviorHelper
{
	public static T GetVisualChild<T>(DependencyObject element) where T : DependencyObject
	{
		if (element == null)
		{
			return null;
		}
		if (element is T)
		{
			return element as T;
		}
		T visualChild = null;
		for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
		{
			var child = VisualTreeHelper.GetChild(element, i);
			if (child is Visual)
			{
				visualChild = GetVisualChild<T>(child as Visual);
			}
			if (visualChild != null)
			{
				break;
			}
		}
		return visualChild;
	}
}
