/*
 * Maps FrameworkElement events to ICommand attached properties so that XAML can bind event
 * handling to commands. Each property's changed callback adds a shared static handler to the
 * element's event when a non-null command is set. It removes that handler when the value becomes
 * null. At event time the handler looks up the command on the sender and calls Execute with the
 * raw event args as the parameter, without consulting CanExecute. On objects that are not
 * FrameworkElements the values are stored but never wired to an event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SharedUI.SoldeVik.Behaviors
{
	/// <summary>
	/// Holds only static members, and every attached property follows the same pattern:
	/// registration, a get/set accessor pair and a forwarding handler.
	/// </summary>
	public sealed class FrameworkAttach
	{
		/// <summary>
		/// Registered with a null default, so the callback first runs when a command is assigned
		/// and runs again to unsubscribe when null is assigned later.
		/// </summary>
		public static readonly DependencyProperty ContextMenuClosingProperty = DependencyProperty.RegisterAttached("ContextMenuClosing", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					// Removing before adding leaves exactly one subscription when one command
					// replaces another, so the command runs once per event.
					frameworkElement.ContextMenuClosing -= ContextMenuClosing;
					frameworkElement.ContextMenuClosing += ContextMenuClosing;
					return;
				}
				// Reached when the new value is null; removing a handler that was never added has
				// no effect.
				frameworkElement.ContextMenuClosing -= ContextMenuClosing;
			}
		}));
		
		/// <summary>
		/// The command receives ContextMenuEventArgs, so it can set Handled to keep the menu from
		/// opening.
		/// </summary>
		public static readonly DependencyProperty ContextMenuOpeningProperty = DependencyProperty.RegisterAttached("ContextMenuOpening", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					frameworkElement.ContextMenuOpening += ContextMenuOpening;
					return;
				}
				frameworkElement.ContextMenuOpening -= ContextMenuOpening;
			}
		}));
		
		/// <summary>
		/// DataContextChanged is a plain CLR event, not a routed one; its args carry the old and
		/// new data context.
		/// </summary>
		public static readonly DependencyProperty DataContextChangedProperty = DependencyProperty.RegisterAttached("DataContextChanged", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					frameworkElement.DataContextChanged -= DataContextChanged;
					frameworkElement.DataContextChanged += DataContextChanged;
					return;
				}
				frameworkElement.DataContextChanged -= DataContextChanged;
			}
		}));
		
		/// <summary>
		/// The Initialized event is raised once per element, so a command assigned after the
		/// element is initialized does not run.
		/// </summary>
		public static readonly DependencyProperty InitializedProperty = DependencyProperty.RegisterAttached("Initialized", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					frameworkElement.Initialized += Initialized;
					return;
				}
				frameworkElement.Initialized -= Initialized;
			}
		}));
		
		/// <summary>
		/// Loaded can be raised again each time the element re-enters a loaded tree, and the
		/// command runs on each of those raises.
		/// </summary>
		public static readonly DependencyProperty LoadedProperty = DependencyProperty.RegisterAttached("Loaded", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					frameworkElement.Loaded -= Loaded;
					frameworkElement.Loaded += Loaded;
					return;
				}
				frameworkElement.Loaded -= Loaded;
			}
		}));
		
		/// <summary>
		/// The command gets RequestBringIntoViewEventArgs and can set Handled to stop enclosing
		/// scrollers from scrolling the element into view.
		/// </summary>
		public static readonly DependencyProperty RequestBringIntoViewProperty = DependencyProperty.RegisterAttached("RequestBringIntoView", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					frameworkElement.RequestBringIntoView += RequestBringIntoView;
					return;
				}
				frameworkElement.RequestBringIntoView -= RequestBringIntoView;
			}
		}));
		
		/// <summary>
		/// Raised after layout changes the element's actual size; SizeChangedEventArgs carries the
		/// previous and new sizes.
		/// </summary>
		public static readonly DependencyProperty SizeChangedProperty = DependencyProperty.RegisterAttached("SizeChanged", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					frameworkElement.SizeChanged -= SizeChanged;
					frameworkElement.SizeChanged += SizeChanged;
					return;
				}
				frameworkElement.SizeChanged -= SizeChanged;
			}
		}));
		
		/// <summary>
		/// The binding engine raises SourceUpdated only for bindings that have
		/// NotifyOnSourceUpdated set.
		/// </summary>
		public static readonly DependencyProperty SourceUpdatedProperty = DependencyProperty.RegisterAttached("SourceUpdated", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					frameworkElement.SourceUpdated += SourceUpdated;
					return;
				}
				frameworkElement.SourceUpdated -= SourceUpdated;
			}
		}));
		
		/// <summary>
		/// Needs NotifyOnTargetUpdated on the binding; the DataTransferEventArgs name the target
		/// object and property that changed.
		/// </summary>
		public static readonly DependencyProperty TargetUpdatedProperty = DependencyProperty.RegisterAttached("TargetUpdated", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					frameworkElement.TargetUpdated += TargetUpdated;
					return;
				}
				frameworkElement.TargetUpdated -= TargetUpdated;
			}
		}));
		
		/// <summary>
		/// Tooltip events occur only on elements that have a ToolTip value.
		/// </summary>
		public static readonly DependencyProperty ToolTipClosingProperty = DependencyProperty.RegisterAttached("ToolTipClosing", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					frameworkElement.ToolTipClosing += ToolTipClosing;
					return;
				}
				frameworkElement.ToolTipClosing -= ToolTipClosing;
			}
		}));
		
		/// <summary>
		/// A command can set Handled on the ToolTipEventArgs to keep the tooltip from showing.
		/// </summary>
		public static readonly DependencyProperty ToolTipOpeningProperty = DependencyProperty.RegisterAttached("ToolTipOpening", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					frameworkElement.ToolTipOpening += ToolTipOpening;
					return;
				}
				frameworkElement.ToolTipOpening -= ToolTipOpening;
			}
		}));

		/// <summary>
		/// The subscription stays in place after unload until the value is set to null, so a later
		/// reload and unload run the command again.
		/// </summary>
		public static readonly DependencyProperty UnloadedProperty = DependencyProperty.RegisterAttached("Unloaded", typeof(ICommand), typeof(FrameworkAttach), new PropertyMetadata(null, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
		{
			if (s is FrameworkElement frameworkElement)
			{
				if (e.NewValue != null)
				{
					frameworkElement.Unloaded += Unloaded;
					return;
				}
				frameworkElement.Unloaded -= Unloaded;
			}
		}));

		/// <summary>
		/// Throws ArgumentNullException for a null target and returns null when no command is set.
		/// </summary>
		public static ICommand GetContextMenuClosing(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(ContextMenuClosingProperty);
		}

		/// <summary>
		/// The changed callback runs only when the stored value actually differs, so passing null
		/// unsubscribes and re-setting the same command does nothing.
		/// </summary>
		public static void SetContextMenuClosing(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(ContextMenuClosingProperty, value);
		}

		/// <summary>
		/// One handler serves every element: it finds the command through the sender, which is the
		/// element the handler was added to and not necessarily the event's original source.
		/// </summary>
		private static void ContextMenuClosing(object sender, ContextMenuEventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				// The null-conditional call skips elements whose command has been cleared; the
				// event args become the command parameter.
				GetContextMenuClosing(target)?.Execute(e);
			}
		}

		public static ICommand GetContextMenuOpening(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(ContextMenuOpeningProperty);
		}

		public static void SetContextMenuOpening(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(ContextMenuOpeningProperty, value);
		}

		/// <summary>
		/// ContextMenuOpening bubbles, so menus requested on descendants also reach this handler
		/// with this element as sender.
		/// </summary>
		private static void ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				GetContextMenuOpening(target)?.Execute(e);
			}
		}

		public static ICommand GetDataContextChanged(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(DataContextChangedProperty);
		}

		public static void SetDataContextChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(DataContextChangedProperty, value);
		}

		/// <summary>
		/// DependencyPropertyChangedEventArgs is a struct, so the command receives a boxed copy.
		/// </summary>
		private static void DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				GetDataContextChanged(target)?.Execute(e);
			}
		}

		public static ICommand GetInitialized(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(InitializedProperty);
		}

		public static void SetInitialized(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(InitializedProperty, value);
		}

		/// <summary>
		/// Gets plain EventArgs, so the command learns only that initialization finished.
		/// </summary>
		private static void Initialized(object sender, EventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				GetInitialized(target)?.Execute(e);
			}
		}

		public static ICommand GetLoaded(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(LoadedProperty);
		}

		public static void SetLoaded(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(LoadedProperty, value);
		}

		private static void Loaded(object sender, RoutedEventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				GetLoaded(target)?.Execute(e);
			}
		}

		public static ICommand GetRequestBringIntoView(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(RequestBringIntoViewProperty);
		}

		public static void SetRequestBringIntoView(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(RequestBringIntoViewProperty, value);
		}

		/// <summary>
		/// RequestBringIntoView bubbles, so requests from descendants, such as focused children,
		/// also reach this handler.
		/// </summary>
		private static void RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				GetRequestBringIntoView(target)?.Execute(e);
			}
		}

		public static ICommand GetSizeChanged(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(SizeChangedProperty);
		}

		public static void SetSizeChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(SizeChangedProperty, value);
		}

		/// <summary>
		/// The command may run many times during one resize, once for each layout pass that changes
		/// the size.
		/// </summary>
		private static void SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				GetSizeChanged(target)?.Execute(e);
			}
		}

		public static ICommand GetSourceUpdated(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(SourceUpdatedProperty);
		}

		public static void SetSourceUpdated(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(SourceUpdatedProperty, value);
		}

		/// <summary>
		/// SourceUpdated bubbles, so one command here observes updates from every descendant
		/// binding that enables the notification.
		/// </summary>
		private static void SourceUpdated(object sender, DataTransferEventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				GetSourceUpdated(target)?.Execute(e);
			}
		}

		public static ICommand GetTargetUpdated(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(TargetUpdatedProperty);
		}

		public static void SetTargetUpdated(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(TargetUpdatedProperty, value);
		}

		/// <summary>
		/// Like SourceUpdated, this bubbles, so descendant bindings also reach the command.
		/// </summary>
		private static void TargetUpdated(object sender, DataTransferEventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				GetTargetUpdated(target)?.Execute(e);
			}
		}

		public static ICommand GetToolTipClosing(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(ToolTipClosingProperty);
		}

		public static void SetToolTipClosing(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(ToolTipClosingProperty, value);
		}

		private static void ToolTipClosing(object sender, ToolTipEventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				GetToolTipClosing(target)?.Execute(e);
			}
		}

		public static ICommand GetToolTipOpening(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(ToolTipOpeningProperty);
		}

		public static void SetToolTipOpening(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(ToolTipOpeningProperty, value);
		}

		private static void ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				GetToolTipOpening(target)?.Execute(e);
			}
		}

		public static ICommand GetUnloaded(DependencyObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			return (ICommand)target.GetValue(UnloadedProperty);
		}

		public static void SetUnloaded(DependencyObject target, ICommand value)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			target.SetValue(UnloadedProperty, value);
		}

		/// <summary>
		/// Receives the same RoutedEventArgs type as Loaded, so a command shared by both properties
		/// cannot tell them apart by parameter type.
		/// </summary>
		private static void Unloaded(object sender, RoutedEventArgs e)
		{
			if (sender is FrameworkElement target)
			{
				GetUnloaded(target)?.Execute(e);
			}
		}
	}
}
