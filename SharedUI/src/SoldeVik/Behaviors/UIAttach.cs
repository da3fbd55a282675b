/*
 * Lets XAML bind ICommand objects to UIElement events through attached properties, one per event,
 * each made of a static Get/Set pair, a registered DependencyProperty and a private static
 * handler. Setting a property runs its change callback. The callback detaches the class's handler
 * from the matching element event, then reattaches it only when the new value is a command, so
 * each element holds at most one such subscription per event. When the event fires, the handler
 * turns the sender back into a UIElement, reads the command stored on that element at that moment,
 * and calls Execute with the event arguments as the parameter. LayoutUpdated works differently: it
 * uses per-element delegates cached in a ConditionalWeakTable, so the element can be recovered and
 * the same delegate removed later.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace SharedUI.SoldeVik.Behaviors
{
	/// <summary>
	/// Attach Methods for UIElement events
	/// </summary>
	public sealed class UIAttach
	{
		/// <summary>
		/// Reads the command stored on any DependencyObject. The cast cannot fail on a stored
		/// value, because the property is registered with type ICommand. An element that never had
		/// the property set yields the registered default, null. The DragEnter handler below calls
		/// this at event time, so a command replaced through a binding takes effect without
		/// resubscribing.
		/// </summary>
		public static ICommand GetDragEnter(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(DragEnterProperty);
		}
		/// <summary>
		/// Writing through SetValue is what runs the change callback on DragEnterProperty. The WPF
		/// XAML parser finds this Set/Get pair by name so that UIAttach.DragEnter can be written as
		/// an attachable property. A null target throws before anything is stored.
		/// </summary>
		public static void SetDragEnter(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(DragEnterProperty, value);
		}
		/// <summary>
		/// The default is null. Plain PropertyMetadata requests no inheritance, so a command set on
		/// a container does not flow down to its children. The callback runs only when the
		/// effective value changes, so assigning the same command instance twice does not call it
		/// again.
		/// </summary>
		public static readonly DependencyProperty DragEnterProperty = DependencyProperty.RegisterAttached("DragEnter", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			// Only UIElement declares these events. On any other DependencyObject the value is
			// stored, but nothing subscribes, and the command never runs.
			if (s is UIElement element)
			{
				// Unsubscribing first keeps one subscription. Going from command A to command B
				// runs -= and then +=, which leaves one handler, whereas += alone would leave two
				// and execute B twice per event. Removing a handler that was never added does
				// nothing. The right-hand DragEnter resolves to the static method below, not to
				// the event, and static method-group delegates compare equal, so -= matches the
				// earlier +=.
				element.DragEnter -= DragEnter;
				// SetValue rejects values that are not ICommand, so this test is false only when
				// the new value is null, for example after ClearValue or a binding that yields
				// null. In that case the element is left unsubscribed.
				if (e.NewValue is ICommand)
					element.DragEnter += DragEnter;
			}
		}));
		/// <summary>
		/// Raised only when the element has AllowDrop set to true. The DragEventArgs instance
		/// itself becomes the command parameter, so the command can inspect e.Data and write
		/// e.Effects or e.Handled, and later handlers on the route see those writes.
		/// </summary>
		static void DragEnter(object sender, DragEventArgs e)
		{
			// sender is the element this handler was added to, not necessarily the one under the
			// pointer. For an event bubbled up from a child, sender is the ancestor that holds the
			// command, and the child is available as e.OriginalSource.
			if (sender is UIElement element)
			{
				// The command is looked up here rather than captured when subscribing, so each
				// element uses its own current value even though all elements share this one
				// static handler.
				ICommand command = GetDragEnter(element);
				// The ?. operator skips the call when the stored value is null by the time the
				// event arrives. CanExecute is not consulted, so any condition for acting has to
				// live inside the command's Execute.
				command?.Execute(e);
			}
		}
		public static ICommand GetDragLeave(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(DragLeaveProperty);
		}
		public static void SetDragLeave(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(DragLeaveProperty, value);
		}
		/// <summary>
		/// Uses the same remove-then-add callback as DragEnter. DragLeave fires as the dragged data
		/// leaves the element's bounds, and, like the other drop-target events, only when AllowDrop
		/// is true.
		/// </summary>
		public static readonly DependencyProperty DragLeaveProperty = DependencyProperty.RegisterAttached("DragLeave", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.DragLeave -= DragLeave;
				if (e.NewValue is ICommand)
					element.DragLeave += DragLeave;
			}
		}));
		/// <summary>
		/// DragLeave bubbles. A command set on a panel therefore also runs when the pointer leaves
		/// one of the panel's children while still inside the panel. Comparing e.OriginalSource
		/// with the panel tells these cases apart.
		/// </summary>
		static void DragLeave(object sender, DragEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetDragLeave(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetDragOver(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(DragOverProperty);
		}
		public static void SetDragOver(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(DragOverProperty, value);
		}
		/// <summary>
		/// DragOver repeats while the pointer moves over the element during a drag, so the bound
		/// command can run many times in one drag operation.
		/// </summary>
		public static readonly DependencyProperty DragOverProperty = DependencyProperty.RegisterAttached("DragOver", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.DragOver -= DragOver;
				if (e.NewValue is ICommand)
					element.DragOver += DragOver;
			}
		}));
		/// <summary>
		/// A command that sets e.Effects changes the drop effect reported back to the drag source.
		/// Marking e.Handled keeps later bubbling handlers, which are added without
		/// handledEventsToo, from running and overriding it.
		/// </summary>
		static void DragOver(object sender, DragEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetDragOver(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetDrop(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(DropProperty);
		}
		public static void SetDrop(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(DropProperty, value);
		}
		/// <summary>
		/// Drop is where dragged data arrives. Like the other drop-target properties, it has no
		/// effect unless AllowDrop is true on the element.
		/// </summary>
		public static readonly DependencyProperty DropProperty = DependencyProperty.RegisterAttached("Drop", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.Drop -= Drop;
				if (e.NewValue is ICommand)
					element.Drop += Drop;
			}
		}));
		/// <summary>
		/// The command reads the payload through e.Data. This handler neither checks the data
		/// format nor sets e.Effects; that is up to the command.
		/// </summary>
		static void Drop(object sender, DragEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetDrop(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetFocusableChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(FocusableChangedProperty);
		}
		public static void SetFocusableChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(FocusableChangedProperty, value);
		}
		/// <summary>
		/// FocusableChanged is a plain CLR event with a DependencyPropertyChangedEventHandler
		/// delegate, not a routed event. Only the element whose own Focusable value changed
		/// triggers its command.
		/// </summary>
		public static readonly DependencyProperty FocusableChangedProperty = DependencyProperty.RegisterAttached("FocusableChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.FocusableChanged -= FocusableChanged;
				if (e.NewValue is ICommand)
					element.FocusableChanged += FocusableChanged;
			}
		}));
		/// <summary>
		/// DependencyPropertyChangedEventArgs is a struct, so Execute receives a boxed copy holding
		/// OldValue and NewValue as boxed bools. It has no Handled flag, and changes the command
		/// makes to the copy do not reach other handlers.
		/// </summary>
		static void FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetFocusableChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetGiveFeedback(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(GiveFeedbackProperty);
		}
		public static void SetGiveFeedback(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(GiveFeedbackProperty, value);
		}
		/// <summary>
		/// GiveFeedback is raised on the drag source, not on the drop target. It repeats during a
		/// DoDragDrop started from this element or from one of its descendants.
		/// </summary>
		public static readonly DependencyProperty GiveFeedbackProperty = DependencyProperty.RegisterAttached("GiveFeedback", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.GiveFeedback -= GiveFeedback;
				if (e.NewValue is ICommand)
					element.GiveFeedback += GiveFeedback;
			}
		}));
		/// <summary>
		/// The command can change e.UseDefaultCursors and e.Handled on the args it receives. This
		/// handler passes them through as they are.
		/// </summary>
		static void GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetGiveFeedback(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetGotFocus(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(GotFocusProperty);
		}
		public static void SetGotFocus(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(GotFocusProperty, value);
		}
		/// <summary>
		/// GotFocus bubbles and tracks logical focus. A command on a container therefore also runs
		/// when a descendant receives focus, with the container as sender.
		/// </summary>
		public static readonly DependencyProperty GotFocusProperty = DependencyProperty.RegisterAttached("GotFocus", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.GotFocus -= GotFocus;
				if (e.NewValue is ICommand)
					element.GotFocus += GotFocus;
			}
		}));
		/// <summary>
		/// RoutedEventArgs carries Source and OriginalSource. The command needs these to learn
		/// which descendant actually took focus, because sender here is always the element holding
		/// the command.
		/// </summary>
		static void GotFocus(object sender, RoutedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetGotFocus(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetGotKeyboardFocus(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(GotKeyboardFocusProperty);
		}
		public static void SetGotKeyboardFocus(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(GotKeyboardFocusProperty, value);
		}
		/// <summary>
		/// Keyboard focus differs from logical focus. This fires when the element, or a descendant
		/// since the event bubbles, becomes the target of keyboard input.
		/// </summary>
		public static readonly DependencyProperty GotKeyboardFocusProperty = DependencyProperty.RegisterAttached("GotKeyboardFocus", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.GotKeyboardFocus -= GotKeyboardFocus;
				if (e.NewValue is ICommand)
					element.GotKeyboardFocus += GotKeyboardFocus;
			}
		}));
		/// <summary>
		/// KeyboardFocusChangedEventArgs gives the command OldFocus and NewFocus, so it can tell
		/// where focus came from as well as where it went.
		/// </summary>
		static void GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetGotKeyboardFocus(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetGotMouseCapture(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(GotMouseCaptureProperty);
		}
		public static void SetGotMouseCapture(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(GotMouseCaptureProperty, value);
		}
		/// <summary>
		/// Fires when the element, or a descendant since the event bubbles, gains mouse capture
		/// through CaptureMouse or Mouse.Capture.
		/// </summary>
		public static readonly DependencyProperty GotMouseCaptureProperty = DependencyProperty.RegisterAttached("GotMouseCapture", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.GotMouseCapture -= GotMouseCapture;
				if (e.NewValue is ICommand)
					element.GotMouseCapture += GotMouseCapture;
			}
		}));
		/// <summary>
		/// With the MouseEventArgs, the command can call e.GetPosition relative to any element to
		/// locate the pointer at the moment capture was taken.
		/// </summary>
		static void GotMouseCapture(object sender, MouseEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetGotMouseCapture(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetGotStylusCapture(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(GotStylusCaptureProperty);
		}
		public static void SetGotStylusCapture(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(GotStylusCaptureProperty, value);
		}
		/// <summary>
		/// Mirrors GotMouseCapture for stylus input and uses the same remove-then-add subscription.
		/// </summary>
		public static readonly DependencyProperty GotStylusCaptureProperty = DependencyProperty.RegisterAttached("GotStylusCapture", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.GotStylusCapture -= GotStylusCapture;
				if (e.NewValue is ICommand)
					element.GotStylusCapture += GotStylusCapture;
			}
		}));
		/// <summary>
		/// StylusEventArgs exposes e.StylusDevice and e.InAir, which give the command the device
		/// that took capture and whether it is touching the surface.
		/// </summary>
		static void GotStylusCapture(object sender, StylusEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetGotStylusCapture(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetGotTouchCapture(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(GotTouchCaptureProperty);
		}
		public static void SetGotTouchCapture(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(GotTouchCaptureProperty, value);
		}
		/// <summary>
		/// Raised when a touch device captures the element. With several contacts down, each
		/// capture raises it separately, and each carries its own TouchDevice in the args.
		/// </summary>
		public static readonly DependencyProperty GotTouchCaptureProperty = DependencyProperty.RegisterAttached("GotTouchCapture", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.GotTouchCapture -= GotTouchCapture;
				if (e.NewValue is ICommand)
					element.GotTouchCapture += GotTouchCapture;
			}
		}));
		/// <summary>
		/// e.TouchDevice identifies the capturing contact, and e.GetTouchPoint returns its position
		/// relative to whichever element the command passes in.
		/// </summary>
		static void GotTouchCapture(object sender, TouchEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetGotTouchCapture(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetIsEnabledChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(IsEnabledChangedProperty);
		}
		public static void SetIsEnabledChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(IsEnabledChangedProperty, value);
		}
		/// <summary>
		/// IsEnabled is coerced from the parent. This event therefore fires when an ancestor is
		/// disabled, even if the element's own local value never changed.
		/// </summary>
		public static readonly DependencyProperty IsEnabledChangedProperty = DependencyProperty.RegisterAttached("IsEnabledChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.IsEnabledChanged -= IsEnabledChanged;
				if (e.NewValue is ICommand)
					element.IsEnabledChanged += IsEnabledChanged;
			}
		}));
		/// <summary>
		/// e.NewValue is a boxed bool. The handler does not check the element's state, so the
		/// command still runs while the element is turning disabled.
		/// </summary>
		static void IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetIsEnabledChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetIsHitTestVisibleChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(IsHitTestVisibleChangedProperty);
		}
		public static void SetIsHitTestVisibleChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(IsHitTestVisibleChangedProperty, value);
		}
		/// <summary>
		/// IsHitTestVisible is likewise coerced from the visual parent, so a change on an ancestor
		/// also reaches descendants that have this command set.
		/// </summary>
		public static readonly DependencyProperty IsHitTestVisibleChangedProperty = DependencyProperty.RegisterAttached("IsHitTestVisibleChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.IsHitTestVisibleChanged -= IsHitTestVisibleChanged;
				if (e.NewValue is ICommand)
					element.IsHitTestVisibleChanged += IsHitTestVisibleChanged;
			}
		}));
		/// <summary>
		/// The command reads OldValue and NewValue as boxed bools from the boxed struct. Nothing in
		/// the args identifies an ancestor that caused the change.
		/// </summary>
		static void IsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetIsHitTestVisibleChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetIsKeyboardFocusedChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(IsKeyboardFocusedChangedProperty);
		}
		public static void SetIsKeyboardFocusedChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(IsKeyboardFocusedChangedProperty, value);
		}
		/// <summary>
		/// Tracks focus on this exact element only. Unlike the bubbling GotKeyboardFocus, a
		/// descendant taking focus does not make this element's IsKeyboardFocused true.
		/// </summary>
		public static readonly DependencyProperty IsKeyboardFocusedChangedProperty = DependencyProperty.RegisterAttached("IsKeyboardFocusedChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.IsKeyboardFocusedChanged -= IsKeyboardFocusedChanged;
				if (e.NewValue is ICommand)
					element.IsKeyboardFocusedChanged += IsKeyboardFocusedChanged;
			}
		}));
		/// <summary>
		/// Fires on both gain and loss of focus, so the command must read e.NewValue to know which
		/// one happened.
		/// </summary>
		static void IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetIsKeyboardFocusedChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetIsKeyboardFocusWithinChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(IsKeyboardFocusWithinChangedProperty);
		}
		public static void SetIsKeyboardFocusWithinChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(IsKeyboardFocusWithinChangedProperty, value);
		}
		/// <summary>
		/// Covers the whole subtree. The value turns true when focus moves into the element or any
		/// descendant, and false when focus leaves the subtree. Moves between descendants do not
		/// raise it.
		/// </summary>
		public static readonly DependencyProperty IsKeyboardFocusWithinChangedProperty = DependencyProperty.RegisterAttached("IsKeyboardFocusWithinChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.IsKeyboardFocusWithinChanged -= IsKeyboardFocusWithinChanged;
				if (e.NewValue is ICommand)
					element.IsKeyboardFocusWithinChanged += IsKeyboardFocusWithinChanged;
			}
		}));
		/// <summary>
		/// As with every property-changed event here, only a real change in the value raises this,
		/// so the command sees alternating true and false values.
		/// </summary>
		static void IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetIsKeyboardFocusWithinChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetIsMouseCapturedChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(IsMouseCapturedChangedProperty);
		}
		public static void SetIsMouseCapturedChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(IsMouseCapturedChangedProperty, value);
		}
		/// <summary>
		/// Changes when this element itself gains or loses mouse capture. A descendant taking
		/// capture is reported by IsMouseCaptureWithinChanged instead.
		/// </summary>
		public static readonly DependencyProperty IsMouseCapturedChangedProperty = DependencyProperty.RegisterAttached("IsMouseCapturedChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.IsMouseCapturedChanged -= IsMouseCapturedChanged;
				if (e.NewValue is ICommand)
					element.IsMouseCapturedChanged += IsMouseCapturedChanged;
			}
		}));
		/// <summary>
		/// e.NewValue says whether capture was just gained or just lost. The args carry no pointer
		/// position.
		/// </summary>
		static void IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetIsMouseCapturedChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetIsMouseCaptureWithinChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(IsMouseCaptureWithinChangedProperty);
		}
		public static void SetIsMouseCaptureWithinChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(IsMouseCaptureWithinChangedProperty, value);
		}
		/// <summary>
		/// True while the element or any of its descendants holds mouse capture. Capture moving
		/// between two descendants leaves the value unchanged and raises nothing.
		/// </summary>
		public static readonly DependencyProperty IsMouseCaptureWithinChangedProperty = DependencyProperty.RegisterAttached("IsMouseCaptureWithinChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.IsMouseCaptureWithinChanged -= IsMouseCaptureWithinChanged;
				if (e.NewValue is ICommand)
					element.IsMouseCaptureWithinChanged += IsMouseCaptureWithinChanged;
			}
		}));
		/// <summary>
		/// The command receives the boxed change args. Use GotMouseCapture to learn which element
		/// took capture.
		/// </summary>
		static void IsMouseCaptureWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetIsMouseCaptureWithinChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetIsMouseDirectlyOverChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(IsMouseDirectlyOverChangedProperty);
		}
		public static void SetIsMouseDirectlyOverChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(IsMouseDirectlyOverChangedProperty, value);
		}
		/// <summary>
		/// Unlike MouseEnter, this value turns false while the pointer is over a child that covers
		/// part of the element, and true again when the pointer returns to the element's own area.
		/// </summary>
		public static readonly DependencyProperty IsMouseDirectlyOverChangedProperty = DependencyProperty.RegisterAttached("IsMouseDirectlyOverChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.IsMouseDirectlyOverChanged -= IsMouseDirectlyOverChanged;
				if (e.NewValue is ICommand)
					element.IsMouseDirectlyOverChanged += IsMouseDirectlyOverChanged;
			}
		}));
		/// <summary>
		/// Can toggle often as the pointer crosses child boundaries, so the command may run many
		/// times during a single hover.
		/// </summary>
		static void IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetIsMouseDirectlyOverChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetIsStylusCapturedChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(IsStylusCapturedChangedProperty);
		}
		public static void SetIsStylusCapturedChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(IsStylusCapturedChangedProperty, value);
		}
		/// <summary>
		/// Stylus counterpart of IsMouseCapturedChanged, limited to capture held by the element
		/// itself.
		/// </summary>
		public static readonly DependencyProperty IsStylusCapturedChangedProperty = DependencyProperty.RegisterAttached("IsStylusCapturedChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.IsStylusCapturedChanged -= IsStylusCapturedChanged;
				if (e.NewValue is ICommand)
					element.IsStylusCapturedChanged += IsStylusCapturedChanged;
			}
		}));
		/// <summary>
		/// e.NewValue is a boxed bool. The args do not identify the stylus device; GotStylusCapture
		/// gives that.
		/// </summary>
		static void IsStylusCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetIsStylusCapturedChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetIsStylusCaptureWithinChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(IsStylusCaptureWithinChangedProperty);
		}
		public static void SetIsStylusCaptureWithinChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(IsStylusCaptureWithinChangedProperty, value);
		}
		/// <summary>
		/// Turns true while the element or any descendant holds stylus capture, and false once
		/// capture leaves the subtree.
		/// </summary>
		public static readonly DependencyProperty IsStylusCaptureWithinChangedProperty = DependencyProperty.RegisterAttached("IsStylusCaptureWithinChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.IsStylusCaptureWithinChanged -= IsStylusCaptureWithinChanged;
				if (e.NewValue is ICommand)
					element.IsStylusCaptureWithinChanged += IsStylusCaptureWithinChanged;
			}
		}));
		/// <summary>
		/// Raised on entering and on leaving the captured state, with OldValue and NewValue as
		/// boxed bools.
		/// </summary>
		static void IsStylusCaptureWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetIsStylusCaptureWithinChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetIsStylusDirectlyOverChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(IsStylusDirectlyOverChangedProperty);
		}
		public static void SetIsStylusDirectlyOverChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(IsStylusDirectlyOverChangedProperty, value);
		}
		/// <summary>
		/// Stylus counterpart of IsMouseDirectlyOverChanged: a child under the stylus makes the
		/// value false for this element.
		/// </summary>
		public static readonly DependencyProperty IsStylusDirectlyOverChangedProperty = DependencyProperty.RegisterAttached("IsStylusDirectlyOverChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.IsStylusDirectlyOverChanged -= IsStylusDirectlyOverChanged;
				if (e.NewValue is ICommand)
					element.IsStylusDirectlyOverChanged += IsStylusDirectlyOverChanged;
			}
		}));
		/// <summary>
		/// The command sees only the boolean transition, not the stylus position.
		/// </summary>
		static void IsStylusDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetIsStylusDirectlyOverChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetIsVisibleChanged(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(IsVisibleChangedProperty);
		}
		public static void SetIsVisibleChanged(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(IsVisibleChangedProperty, value);
		}
		/// <summary>
		/// IsVisible is true only when the element and all its ancestors are visible and the
		/// element is in a displayed tree. This event therefore also fires when an ancestor's
		/// visibility changes and when the element is added to or removed from that tree.
		/// </summary>
		public static readonly DependencyProperty IsVisibleChangedProperty = DependencyProperty.RegisterAttached("IsVisibleChanged", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.IsVisibleChanged -= IsVisibleChanged;
				if (e.NewValue is ICommand)
					element.IsVisibleChanged += IsVisibleChanged;
			}
		}));
		/// <summary>
		/// Reading e.NewValue as a bool tells the command whether the element just became visible
		/// or hidden.
		/// </summary>
		static void IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetIsVisibleChanged(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetKeyDown(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(KeyDownProperty);
		}
		public static void SetKeyDown(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(KeyDownProperty, value);
		}
		/// <summary>
		/// KeyDown bubbles from the focused element. Controls that consume certain keys mark them
		/// handled, and because this handler is added without handledEventsToo, those keys never
		/// reach the command.
		/// </summary>
		public static readonly DependencyProperty KeyDownProperty = DependencyProperty.RegisterAttached("KeyDown", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.KeyDown -= KeyDown;
				if (e.NewValue is ICommand)
					element.KeyDown += KeyDown;
			}
		}));
		/// <summary>
		/// e.Key gives the key and e.IsRepeat marks auto-repeat, so holding a key down executes the
		/// command over and over. Setting e.Handled in the command stops further bubbling.
		/// </summary>
		static void KeyDown(object sender, KeyEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetKeyDown(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetKeyUp(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(KeyUpProperty);
		}
		public static void SetKeyUp(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(KeyUpProperty, value);
		}
		/// <summary>
		/// Same subscription scheme as KeyDown. KeyUp bubbles from the focused element when a key
		/// is released.
		/// </summary>
		public static readonly DependencyProperty KeyUpProperty = DependencyProperty.RegisterAttached("KeyUp", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.KeyUp -= KeyUp;
				if (e.NewValue is ICommand)
					element.KeyUp += KeyUp;
			}
		}));
		/// <summary>
		/// Auto-repeat does not produce extra KeyUp events, so for one press-and-hold this runs
		/// once, on release.
		/// </summary>
		static void KeyUp(object sender, KeyEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetKeyUp(element);
				command?.Execute(e);
			}
		}
		/// <summary>
		/// Besides XAML and code-behind, this is called by the LayoutUpdated handler, which gets
		/// the element from the cached delegate rather than from the raw event's sender.
		/// </summary>
		public static ICommand GetLayoutUpdated(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(LayoutUpdatedProperty);
		}
		public static void SetLayoutUpdated(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(LayoutUpdatedProperty, value);
		}
		// LayoutUpdated is raised with a null sender, so each element gets a handler of its own that passes it on.
		static readonly ConditionalWeakTable<UIElement, EventHandler> layoutUpdatedHandlers = new ConditionalWeakTable<UIElement, EventHandler>();
		/// <summary>
		/// The callback subscribes a per-element delegate rather than the static method. The table
		/// makes that delegate the same instance on every call for a given element, which the -=
		/// below needs in order to match.
		/// </summary>
		public static readonly DependencyProperty LayoutUpdatedProperty = DependencyProperty.RegisterAttached("LayoutUpdated", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				// GetValue builds the delegate the first time for this element and returns the
				// stored one afterwards. The lambda captures el, the table key, and
				// ConditionalWeakTable holds its keys weakly, so the table alone does not keep an
				// element alive. A freshly built lambda on each call would differ from the one
				// added earlier, and -= would not match it.
				EventHandler handler = layoutUpdatedHandlers.GetValue(element, el => (sender, args) => LayoutUpdated(el, args));
				// As with the other events, going from command A to command B leaves one
				// subscription. Clearing the property unsubscribes but keeps the cached delegate
				// in the table for a later reuse.
				element.LayoutUpdated -= handler;
				if (e.NewValue is ICommand)
					element.LayoutUpdated += handler;
			}
		}));
		/// <summary>
		/// Receives the element as sender from the cached lambda, never the raw event's null
		/// sender. LayoutUpdated can follow layout passes that involve other elements, so the
		/// command may run even when this element's own layout did not change.
		/// </summary>
		static void LayoutUpdated(object sender, EventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetLayoutUpdated(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetLostFocus(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(LostFocusProperty);
		}
		public static void SetLostFocus(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(LostFocusProperty, value);
		}
		/// <summary>
		/// LostFocus bubbles like GotFocus. A container's command runs whenever any descendant
		/// gives up logical focus.
		/// </summary>
		public static readonly DependencyProperty LostFocusProperty = DependencyProperty.RegisterAttached("LostFocus", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.LostFocus -= LostFocus;
				if (e.NewValue is ICommand)
					element.LostFocus += LostFocus;
			}
		}));
		/// <summary>
		/// The command gets e.OriginalSource to learn which element lost focus. Logical focus can
		/// stay set within a focus scope even when keyboard focus moves elsewhere.
		/// </summary>
		static void LostFocus(object sender, RoutedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetLostFocus(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetLostKeyboardFocus(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(LostKeyboardFocusProperty);
		}
		public static void SetLostKeyboardFocus(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(LostKeyboardFocusProperty, value);
		}
		/// <summary>
		/// Bubbling keyboard-focus loss. A command on a container runs even when focus moves
		/// between two of its own descendants.
		/// </summary>
		public static readonly DependencyProperty LostKeyboardFocusProperty = DependencyProperty.RegisterAttached("LostKeyboardFocus", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.LostKeyboardFocus -= LostKeyboardFocus;
				if (e.NewValue is ICommand)
					element.LostKeyboardFocus += LostKeyboardFocus;
			}
		}));
		/// <summary>
		/// e.NewFocus tells the command where keyboard focus went, so it can ignore moves that stay
		/// inside the container.
		/// </summary>
		static void LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetLostKeyboardFocus(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetLostMouseCapture(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(LostMouseCaptureProperty);
		}
		public static void SetLostMouseCapture(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(LostMouseCaptureProperty, value);
		}
		/// <summary>
		/// Fires when the element, or a bubbling descendant, loses mouse capture, whether through
		/// ReleaseMouseCapture or because capture moved to another element.
		/// </summary>
		public static readonly DependencyProperty LostMouseCaptureProperty = DependencyProperty.RegisterAttached("LostMouseCapture", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.LostMouseCapture -= LostMouseCapture;
				if (e.NewValue is ICommand)
					element.LostMouseCapture += LostMouseCapture;
			}
		}));
		/// <summary>
		/// Handy for ending a drag gesture that began with capture. The command receives
		/// MouseEventArgs with the current pointer state.
		/// </summary>
		static void LostMouseCapture(object sender, MouseEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetLostMouseCapture(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetLostStylusCapture(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(LostStylusCaptureProperty);
		}
		public static void SetLostStylusCapture(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(LostStylusCaptureProperty, value);
		}
		/// <summary>
		/// Stylus counterpart of LostMouseCapture, bubbling from the element that lost capture.
		/// </summary>
		public static readonly DependencyProperty LostStylusCaptureProperty = DependencyProperty.RegisterAttached("LostStylusCapture", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.LostStylusCapture -= LostStylusCapture;
				if (e.NewValue is ICommand)
					element.LostStylusCapture += LostStylusCapture;
			}
		}));
		/// <summary>
		/// StylusEventArgs gives the device whose capture ended.
		/// </summary>
		static void LostStylusCapture(object sender, StylusEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetLostStylusCapture(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetLostTouchCapture(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(LostTouchCaptureProperty);
		}
		public static void SetLostTouchCapture(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(LostTouchCaptureProperty, value);
		}
		/// <summary>
		/// Raised separately for each touch contact whose capture on the element ends.
		/// </summary>
		public static readonly DependencyProperty LostTouchCaptureProperty = DependencyProperty.RegisterAttached("LostTouchCapture", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.LostTouchCapture -= LostTouchCapture;
				if (e.NewValue is ICommand)
					element.LostTouchCapture += LostTouchCapture;
			}
		}));
		/// <summary>
		/// e.TouchDevice tells the command which contact released capture, so per-contact tracking
		/// can be cleaned up.
		/// </summary>
		static void LostTouchCapture(object sender, TouchEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetLostTouchCapture(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetMouseDown(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(MouseDownProperty);
		}
		public static void SetMouseDown(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(MouseDownProperty, value);
		}
		/// <summary>
		/// MouseDown bubbles for every button. e.ChangedButton tells which button, and e.ClickCount
		/// is 2 on the second press of a double-click.
		/// </summary>
		public static readonly DependencyProperty MouseDownProperty = DependencyProperty.RegisterAttached("MouseDown", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.MouseDown -= MouseDown;
				if (e.NewValue is ICommand)
					element.MouseDown += MouseDown;
			}
		}));
		/// <summary>
		/// Controls that consume button presses mark them handled below this element, so a
		/// container's command may not see those presses.
		/// </summary>
		static void MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetMouseDown(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetMouseEnter(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(MouseEnterProperty);
		}
		public static void SetMouseEnter(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(MouseEnterProperty, value);
		}
		/// <summary>
		/// MouseEnter does not bubble. A container's command runs once when the pointer enters the
		/// container, not again for each child it crosses.
		/// </summary>
		public static readonly DependencyProperty MouseEnterProperty = DependencyProperty.RegisterAttached("MouseEnter", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.MouseEnter -= MouseEnter;
				if (e.NewValue is ICommand)
					element.MouseEnter += MouseEnter;
			}
		}));
		/// <summary>
		/// e.GetPosition can locate the pointer at entry, relative to any element the command
		/// chooses.
		/// </summary>
		static void MouseEnter(object sender, MouseEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetMouseEnter(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetMouseLeave(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(MouseLeaveProperty);
		}
		public static void SetMouseLeave(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(MouseLeaveProperty, value);
		}
		/// <summary>
		/// MouseLeave does not bubble either. It fires when the pointer leaves the element's
		/// bounds, not when it moves onto a child.
		/// </summary>
		public static readonly DependencyProperty MouseLeaveProperty = DependencyProperty.RegisterAttached("MouseLeave", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.MouseLeave -= MouseLeave;
				if (e.NewValue is ICommand)
					element.MouseLeave += MouseLeave;
			}
		}));
		/// <summary>
		/// Also raised when the element loses the pointer for other reasons, so the command should
		/// not assume the pointer moved.
		/// </summary>
		static void MouseLeave(object sender, MouseEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetMouseLeave(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetMouseLeftButtonDown(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(MouseLeftButtonDownProperty);
		}
		public static void SetMouseLeftButtonDown(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(MouseLeftButtonDownProperty, value);
		}
		/// <summary>
		/// ButtonBase-derived controls handle MouseLeftButtonDown themselves, so on a Button this
		/// command does not run. PreviewMouseLeftButtonDown reaches such controls first.
		/// </summary>
		public static readonly DependencyProperty MouseLeftButtonDownProperty = DependencyProperty.RegisterAttached("MouseLeftButtonDown", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.MouseLeftButtonDown -= MouseLeftButtonDown;
				if (e.NewValue is ICommand)
					element.MouseLeftButtonDown += MouseLeftButtonDown;
			}
		}));
		/// <summary>
		/// The MouseButtonEventArgs include ClickCount, so one command can tell a single click from
		/// a double click by testing for 2.
		/// </summary>
		static void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetMouseLeftButtonDown(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetMouseLeftButtonUp(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(MouseLeftButtonUpProperty);
		}
		public static void SetMouseLeftButtonUp(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(MouseLeftButtonUpProperty, value);
		}
		/// <summary>
		/// Same subscription scheme as MouseLeftButtonDown. Controls that handle the press usually
		/// handle the release too.
		/// </summary>
		public static readonly DependencyProperty MouseLeftButtonUpProperty = DependencyProperty.RegisterAttached("MouseLeftButtonUp", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.MouseLeftButtonUp -= MouseLeftButtonUp;
				if (e.NewValue is ICommand)
					element.MouseLeftButtonUp += MouseLeftButtonUp;
			}
		}));
		/// <summary>
		/// The command runs on release whether or not the press happened over the same element,
		/// unless mouse capture routed the release elsewhere.
		/// </summary>
		static void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetMouseLeftButtonUp(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetMouseMove(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(MouseMoveProperty);
		}
		public static void SetMouseMove(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(MouseMoveProperty, value);
		}
		/// <summary>
		/// MouseMove fires on each pointer movement over the element or its children, or anywhere
		/// while the element holds capture. The command runs at input frequency on the UI thread.
		/// </summary>
		public static readonly DependencyProperty MouseMoveProperty = DependencyProperty.RegisterAttached("MouseMove", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.MouseMove -= MouseMove;
				if (e.NewValue is ICommand)
					element.MouseMove += MouseMove;
			}
		}));
		/// <summary>
		/// e.LeftButton and the other button states let the command tell a drag from a plain hover,
		/// without tracking presses separately.
		/// </summary>
		static void MouseMove(object sender, MouseEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetMouseMove(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetMouseRightButtonDown(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(MouseRightButtonDownProperty);
		}
		public static void SetMouseRightButtonDown(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(MouseRightButtonDownProperty, value);
		}
		/// <summary>
		/// Right-button press, bubbling like MouseDown but limited to the right button.
		/// </summary>
		public static readonly DependencyProperty MouseRightButtonDownProperty = DependencyProperty.RegisterAttached("MouseRightButtonDown", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.MouseRightButtonDown -= MouseRightButtonDown;
				if (e.NewValue is ICommand)
					element.MouseRightButtonDown += MouseRightButtonDown;
			}
		}));
		/// <summary>
		/// e.ClickCount and e.GetPosition describe the press. Setting e.Handled stops ancestors'
		/// handlers.
		/// </summary>
		static void MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetMouseRightButtonDown(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetMouseRightButtonUp(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(MouseRightButtonUpProperty);
		}
		public static void SetMouseRightButtonUp(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(MouseRightButtonUpProperty, value);
		}
		/// <summary>
		/// Right-button release. It runs before any context menu opening that follows, which
		/// happens separately from this handler.
		/// </summary>
		public static readonly DependencyProperty MouseRightButtonUpProperty = DependencyProperty.RegisterAttached("MouseRightButtonUp", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.MouseRightButtonUp -= MouseRightButtonUp;
				if (e.NewValue is ICommand)
					element.MouseRightButtonUp += MouseRightButtonUp;
			}
		}));
		/// <summary>
		/// The MouseButtonEventArgs are passed unchanged, so the command sees the same ButtonState
		/// and position as any other handler.
		/// </summary>
		static void MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetMouseRightButtonUp(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetMouseUp(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(MouseUpProperty);
		}
		public static void SetMouseUp(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(MouseUpProperty, value);
		}
		/// <summary>
		/// MouseUp bubbles for every button. e.ChangedButton identifies the released button.
		/// </summary>
		public static readonly DependencyProperty MouseUpProperty = DependencyProperty.RegisterAttached("MouseUp", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.MouseUp -= MouseUp;
				if (e.NewValue is ICommand)
					element.MouseUp += MouseUp;
			}
		}));
		/// <summary>
		/// If another element has mouse capture, the release goes to that element instead and this
		/// command does not run.
		/// </summary>
		static void MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetMouseUp(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetMouseWheel(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(MouseWheelProperty);
		}
		public static void SetMouseWheel(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(MouseWheelProperty, value);
		}
		/// <summary>
		/// e.Delta is positive when the wheel turns away from the user and negative when it turns
		/// toward the user. ScrollViewer handles wheel input itself, so inside one this command may
		/// never run.
		/// </summary>
		public static readonly DependencyProperty MouseWheelProperty = DependencyProperty.RegisterAttached("MouseWheel", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.MouseWheel -= MouseWheel;
				if (e.NewValue is ICommand)
					element.MouseWheel += MouseWheel;
			}
		}));
		/// <summary>
		/// Setting e.Handled in the command stops the wheel event from reaching ancestors such as
		/// an enclosing scroll area.
		/// </summary>
		static void MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetMouseWheel(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewDragEnter(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewDragEnterProperty);
		}
		public static void SetPreviewDragEnter(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewDragEnterProperty, value);
		}
		/// <summary>
		/// Preview events tunnel from the root toward the target before the matching bubbling
		/// event. A command on an ancestor here runs before any DragEnter command below it, and
		/// e.Handled set here suppresses both.
		/// </summary>
		public static readonly DependencyProperty PreviewDragEnterProperty = DependencyProperty.RegisterAttached("PreviewDragEnter", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewDragEnter -= PreviewDragEnter;
				if (e.NewValue is ICommand)
					element.PreviewDragEnter += PreviewDragEnter;
			}
		}));
		/// <summary>
		/// Still requires AllowDrop on the element. The command receives the same DragEventArgs
		/// that the bubbling DragEnter will use.
		/// </summary>
		static void PreviewDragEnter(object sender, DragEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewDragEnter(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewDragLeave(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewDragLeaveProperty);
		}
		public static void SetPreviewDragLeave(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewDragLeaveProperty, value);
		}
		/// <summary>
		/// Tunneling counterpart of DragLeave, raised from the outermost ancestor inward.
		/// </summary>
		public static readonly DependencyProperty PreviewDragLeaveProperty = DependencyProperty.RegisterAttached("PreviewDragLeave", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewDragLeave -= PreviewDragLeave;
				if (e.NewValue is ICommand)
					element.PreviewDragLeave += PreviewDragLeave;
			}
		}));
		/// <summary>
		/// Marking e.Handled here keeps the bubbling DragLeave handlers, including a DragLeave
		/// command, from running.
		/// </summary>
		static void PreviewDragLeave(object sender, DragEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewDragLeave(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewDragOver(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewDragOverProperty);
		}
		public static void SetPreviewDragOver(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewDragOverProperty, value);
		}
		/// <summary>
		/// Tunneling counterpart of DragOver. It repeats during the drag just as DragOver does.
		/// </summary>
		public static readonly DependencyProperty PreviewDragOverProperty = DependencyProperty.RegisterAttached("PreviewDragOver", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewDragOver -= PreviewDragOver;
				if (e.NewValue is ICommand)
					element.PreviewDragOver += PreviewDragOver;
			}
		}));
		/// <summary>
		/// Setting e.Effects here lets an ancestor decide the drop effect before the target's own
		/// DragOver handlers run.
		/// </summary>
		static void PreviewDragOver(object sender, DragEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewDragOver(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewDrop(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewDropProperty);
		}
		public static void SetPreviewDrop(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewDropProperty, value);
		}
		/// <summary>
		/// Tunneling counterpart of Drop. An ancestor's command sees the data before the element
		/// under the pointer does.
		/// </summary>
		public static readonly DependencyProperty PreviewDropProperty = DependencyProperty.RegisterAttached("PreviewDrop", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewDrop -= PreviewDrop;
				if (e.NewValue is ICommand)
					element.PreviewDrop += PreviewDrop;
			}
		}));
		/// <summary>
		/// If the command marks e.Handled, the target's bubbling Drop handlers, including a Drop
		/// command, do not run.
		/// </summary>
		static void PreviewDrop(object sender, DragEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewDrop(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewGotKeyboardFocus(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewGotKeyboardFocusProperty);
		}
		public static void SetPreviewGotKeyboardFocus(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewGotKeyboardFocusProperty, value);
		}
		/// <summary>
		/// Tunnels from the root before focus actually moves. A command that marks e.Handled keeps
		/// the element from receiving keyboard focus.
		/// </summary>
		public static readonly DependencyProperty PreviewGotKeyboardFocusProperty = DependencyProperty.RegisterAttached("PreviewGotKeyboardFocus", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewGotKeyboardFocus -= PreviewGotKeyboardFocus;
				if (e.NewValue is ICommand)
					element.PreviewGotKeyboardFocus += PreviewGotKeyboardFocus;
			}
		}));
		/// <summary>
		/// e.NewFocus is the element about to receive focus, which may be a descendant of the
		/// sender.
		/// </summary>
		static void PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewGotKeyboardFocus(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewGiveFeedback(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewGiveFeedbackProperty);
		}
		public static void SetPreviewGiveFeedback(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewGiveFeedbackProperty, value);
		}
		/// <summary>
		/// Tunneling counterpart of GiveFeedback on the drag source, raised before the bubbling
		/// one.
		/// </summary>
		public static readonly DependencyProperty PreviewGiveFeedbackProperty = DependencyProperty.RegisterAttached("PreviewGiveFeedback", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewGiveFeedback -= PreviewGiveFeedback;
				if (e.NewValue is ICommand)
					element.PreviewGiveFeedback += PreviewGiveFeedback;
			}
		}));
		/// <summary>
		/// An ancestor can set e.UseDefaultCursors and e.Handled here before the source element's
		/// own feedback handlers run.
		/// </summary>
		static void PreviewGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewGiveFeedback(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewKeyDown(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewKeyDownProperty);
		}
		public static void SetPreviewKeyDown(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewKeyDownProperty, value);
		}
		/// <summary>
		/// Keys that controls consume in KeyDown still pass through this tunneling stage first, so
		/// a command here sees keys that never arrive as KeyDown.
		/// </summary>
		public static readonly DependencyProperty PreviewKeyDownProperty = DependencyProperty.RegisterAttached("PreviewKeyDown", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewKeyDown -= PreviewKeyDown;
				if (e.NewValue is ICommand)
					element.PreviewKeyDown += PreviewKeyDown;
			}
		}));
		/// <summary>
		/// Marking e.Handled in the command stops the key before the focused control processes it,
		/// and also suppresses the bubbling KeyDown.
		/// </summary>
		static void PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewKeyDown(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewKeyUp(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewKeyUpProperty);
		}
		public static void SetPreviewKeyUp(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewKeyUpProperty, value);
		}
		/// <summary>
		/// Tunneling key release, raised from the root down before KeyUp.
		/// </summary>
		public static readonly DependencyProperty PreviewKeyUpProperty = DependencyProperty.RegisterAttached("PreviewKeyUp", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewKeyUp -= PreviewKeyUp;
				if (e.NewValue is ICommand)
					element.PreviewKeyUp += PreviewKeyUp;
			}
		}));
		/// <summary>
		/// e.Key and e.KeyStates describe the released key. Handling it here also prevents the
		/// paired bubbling KeyUp.
		/// </summary>
		static void PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewKeyUp(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewLostKeyboardFocus(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewLostKeyboardFocusProperty);
		}
		public static void SetPreviewLostKeyboardFocus(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewLostKeyboardFocusProperty, value);
		}
		/// <summary>
		/// Tunnels before focus leaves. A command that marks e.Handled keeps focus where it is.
		/// </summary>
		public static readonly DependencyProperty PreviewLostKeyboardFocusProperty = DependencyProperty.RegisterAttached("PreviewLostKeyboardFocus", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewLostKeyboardFocus -= PreviewLostKeyboardFocus;
				if (e.NewValue is ICommand)
					element.PreviewLostKeyboardFocus += PreviewLostKeyboardFocus;
			}
		}));
		/// <summary>
		/// e.NewFocus shows where focus is about to go, so the command can decide whether to allow
		/// the move.
		/// </summary>
		static void PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewLostKeyboardFocus(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewMouseDown(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewMouseDownProperty);
		}
		public static void SetPreviewMouseDown(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewMouseDownProperty, value);
		}
		/// <summary>
		/// Tunneling counterpart of MouseDown for any button. It reaches controls that later mark
		/// the bubbling press handled.
		/// </summary>
		public static readonly DependencyProperty PreviewMouseDownProperty = DependencyProperty.RegisterAttached("PreviewMouseDown", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewMouseDown -= PreviewMouseDown;
				if (e.NewValue is ICommand)
					element.PreviewMouseDown += PreviewMouseDown;
			}
		}));
		/// <summary>
		/// A command on an ancestor runs before the clicked child reacts. Setting e.Handled here
		/// stops both tunneling and bubbling handlers below.
		/// </summary>
		static void PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewMouseDown(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewMouseLeftButtonDown(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewMouseLeftButtonDownProperty);
		}
		public static void SetPreviewMouseLeftButtonDown(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewMouseLeftButtonDownProperty, value);
		}
		/// <summary>
		/// Reaches Button and similar controls, which consume the bubbling MouseLeftButtonDown, so
		/// this is where a left-press command can run on them.
		/// </summary>
		public static readonly DependencyProperty PreviewMouseLeftButtonDownProperty = DependencyProperty.RegisterAttached("PreviewMouseLeftButtonDown", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewMouseLeftButtonDown -= PreviewMouseLeftButtonDown;
				if (e.NewValue is ICommand)
					element.PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDown;
			}
		}));
		/// <summary>
		/// Marking e.Handled here can stop a ButtonBase-derived control from processing the click
		/// at all.
		/// </summary>
		static void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewMouseLeftButtonDown(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewMouseLeftButtonUp(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewMouseLeftButtonUpProperty);
		}
		public static void SetPreviewMouseLeftButtonUp(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewMouseLeftButtonUpProperty, value);
		}
		/// <summary>
		/// Tunneling left-button release, raised before the target's own MouseLeftButtonUp
		/// handling.
		/// </summary>
		public static readonly DependencyProperty PreviewMouseLeftButtonUpProperty = DependencyProperty.RegisterAttached("PreviewMouseLeftButtonUp", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewMouseLeftButtonUp -= PreviewMouseLeftButtonUp;
				if (e.NewValue is ICommand)
					element.PreviewMouseLeftButtonUp += PreviewMouseLeftButtonUp;
			}
		}));
		/// <summary>
		/// The command receives MouseButtonEventArgs with ClickCount and position, exactly as the
		/// bubbling release would.
		/// </summary>
		static void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewMouseLeftButtonUp(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewMouseMove(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewMouseMoveProperty);
		}
		public static void SetPreviewMouseMove(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewMouseMoveProperty, value);
		}
		/// <summary>
		/// Tunneling pointer movement, as frequent as MouseMove, so the command again runs at input
		/// frequency.
		/// </summary>
		public static readonly DependencyProperty PreviewMouseMoveProperty = DependencyProperty.RegisterAttached("PreviewMouseMove", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewMouseMove -= PreviewMouseMove;
				if (e.NewValue is ICommand)
					element.PreviewMouseMove += PreviewMouseMove;
			}
		}));
		/// <summary>
		/// An ancestor's command here observes movement before any child handles it, which suits
		/// drag-start detection on a container.
		/// </summary>
		static void PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewMouseMove(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewMouseRightButtonDown(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewMouseRightButtonDownProperty);
		}
		public static void SetPreviewMouseRightButtonDown(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewMouseRightButtonDownProperty, value);
		}
		/// <summary>
		/// Tunneling right-button press, raised from the root down before MouseRightButtonDown.
		/// </summary>
		public static readonly DependencyProperty PreviewMouseRightButtonDownProperty = DependencyProperty.RegisterAttached("PreviewMouseRightButtonDown", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewMouseRightButtonDown -= PreviewMouseRightButtonDown;
				if (e.NewValue is ICommand)
					element.PreviewMouseRightButtonDown += PreviewMouseRightButtonDown;
			}
		}));
		/// <summary>
		/// Setting e.Handled here keeps descendants from seeing the press.
		/// </summary>
		static void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewMouseRightButtonDown(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewMouseRightButtonUp(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewMouseRightButtonUpProperty);
		}
		public static void SetPreviewMouseRightButtonUp(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewMouseRightButtonUpProperty, value);
		}
		/// <summary>
		/// Tunneling right-button release, raised before MouseRightButtonUp.
		/// </summary>
		public static readonly DependencyProperty PreviewMouseRightButtonUpProperty = DependencyProperty.RegisterAttached("PreviewMouseRightButtonUp", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewMouseRightButtonUp -= PreviewMouseRightButtonUp;
				if (e.NewValue is ICommand)
					element.PreviewMouseRightButtonUp += PreviewMouseRightButtonUp;
			}
		}));
		/// <summary>
		/// The command gets the same args instance that the bubbling release will carry.
		/// </summary>
		static void PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewMouseRightButtonUp(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewMouseUp(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewMouseUpProperty);
		}
		public static void SetPreviewMouseUp(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewMouseUpProperty, value);
		}
		/// <summary>
		/// Tunneling counterpart of MouseUp for any button.
		/// </summary>
		public static readonly DependencyProperty PreviewMouseUpProperty = DependencyProperty.RegisterAttached("PreviewMouseUp", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewMouseUp -= PreviewMouseUp;
				if (e.NewValue is ICommand)
					element.PreviewMouseUp += PreviewMouseUp;
			}
		}));
		/// <summary>
		/// e.ChangedButton tells the command which button was released, before any target handles
		/// it.
		/// </summary>
		static void PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewMouseUp(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewMouseWheel(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewMouseWheelProperty);
		}
		public static void SetPreviewMouseWheel(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewMouseWheelProperty, value);
		}
		/// <summary>
		/// Tunnels before ScrollViewer and similar controls consume the wheel, so a command here
		/// runs even inside a scrolling area.
		/// </summary>
		public static readonly DependencyProperty PreviewMouseWheelProperty = DependencyProperty.RegisterAttached("PreviewMouseWheel", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewMouseWheel -= PreviewMouseWheel;
				if (e.NewValue is ICommand)
					element.PreviewMouseWheel += PreviewMouseWheel;
			}
		}));
		/// <summary>
		/// Marking e.Handled in the command keeps an inner scroll area from scrolling on this wheel
		/// step.
		/// </summary>
		static void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewMouseWheel(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewQueryContinueDrag(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewQueryContinueDragProperty);
		}
		public static void SetPreviewQueryContinueDrag(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewQueryContinueDragProperty, value);
		}
		/// <summary>
		/// Tunneling counterpart of QueryContinueDrag on the drag source.
		/// </summary>
		public static readonly DependencyProperty PreviewQueryContinueDragProperty = DependencyProperty.RegisterAttached("PreviewQueryContinueDrag", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewQueryContinueDrag -= PreviewQueryContinueDrag;
				if (e.NewValue is ICommand)
					element.PreviewQueryContinueDrag += PreviewQueryContinueDrag;
			}
		}));
		/// <summary>
		/// The command can set e.Action to Continue, Drop or Cancel, for example cancelling when
		/// e.EscapePressed is true, and mark e.Handled so the bubbling handlers do not override
		/// that choice.
		/// </summary>
		static void PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewQueryContinueDrag(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetPreviewTextInput(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(PreviewTextInputProperty);
		}
		public static void SetPreviewTextInput(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(PreviewTextInputProperty, value);
		}
		/// <summary>
		/// Text-editing controls insert text during the bubbling TextInput stage. This tunneling
		/// stage runs first and reaches the command before insertion.
		/// </summary>
		public static readonly DependencyProperty PreviewTextInputProperty = DependencyProperty.RegisterAttached("PreviewTextInput", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.PreviewTextInput -= PreviewTextInput;
				if (e.NewValue is ICommand)
					element.PreviewTextInput += PreviewTextInput;
			}
		}));
		/// <summary>
		/// e.Text holds the composed text, which can be more than one character. A command that
		/// marks e.Handled drops the input before the control inserts it.
		/// </summary>
		static void PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetPreviewTextInput(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetQueryContinueDrag(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(QueryContinueDragProperty);
		}
		public static void SetQueryContinueDrag(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(QueryContinueDragProperty, value);
		}
		/// <summary>
		/// Raised on the drag source when keyboard or mouse-button state changes during DoDragDrop.
		/// The command can set e.Action and mark e.Handled.
		/// </summary>
		public static readonly DependencyProperty QueryContinueDragProperty = DependencyProperty.RegisterAttached("QueryContinueDrag", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.QueryContinueDrag -= QueryContinueDrag;
				if (e.NewValue is ICommand)
					element.QueryContinueDrag += QueryContinueDrag;
			}
		}));
		/// <summary>
		/// e.KeyStates reports which buttons and modifier keys are down, so the command can end the
		/// drag when the originating button is released.
		/// </summary>
		static void QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetQueryContinueDrag(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetQueryCursor(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(QueryCursorProperty);
		}
		public static void SetQueryCursor(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(QueryCursorProperty, value);
		}
		/// <summary>
		/// Raised when the cursor over the element is being chosen. The command sets e.Cursor and
		/// marks e.Handled to override it.
		/// </summary>
		public static readonly DependencyProperty QueryCursorProperty = DependencyProperty.RegisterAttached("QueryCursor", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.QueryCursor -= QueryCursor;
				if (e.NewValue is ICommand)
					element.QueryCursor += QueryCursor;
			}
		}));
		/// <summary>
		/// If the command does not set e.Handled, the cursor it assigned may be replaced by later
		/// handlers on the route.
		/// </summary>
		static void QueryCursor(object sender, QueryCursorEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetQueryCursor(element);
				command?.Execute(e);
			}
		}
		public static ICommand GetTextInput(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			return (ICommand)target.GetValue(TextInputProperty);
		}
		public static void SetTextInput(DependencyObject target, ICommand value)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			target.SetValue(TextInputProperty, value);
		}
		/// <summary>
		/// TextInput bubbles after text composition. Editing controls such as TextBox commonly
		/// handle it themselves, so a command here may only see text typed into other elements.
		/// </summary>
		public static readonly DependencyProperty TextInputProperty = DependencyProperty.RegisterAttached("TextInput", typeof(ICommand), typeof(UIAttach), new PropertyMetadata(null, (s, e) =>
		{
			if (s is UIElement element)
			{
				element.TextInput -= TextInput;
				if (e.NewValue is ICommand)
					element.TextInput += TextInput;
			}
		}));
		/// <summary>
		/// e.Text is the composed string, which can be empty for some composition events. The
		/// handler passes it through without inspecting it.
		/// </summary>
		static void TextInput(object sender, TextCompositionEventArgs e)
		{
			if (sender is UIElement element)
			{
				ICommand command = GetTextInput(element);
				command?.Execute(e);
			}
		}
	}
}
