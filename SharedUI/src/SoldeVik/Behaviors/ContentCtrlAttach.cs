/*
 * Adds attached properties that run an ICommand on a ContentControl's double-click or preview
 * double-click, passing the mouse event args as the parameter. Setting a property's value
 * subscribes one static handler. The handler reads the current command when the event fires, so
 * changing the command needs no resubscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SharedUI.SoldeVik.Behaviors;

public sealed class ContentCtrlAttach
{
  /// <summary>
  /// Setting this on an element that is not a ContentControl stores the value but attaches no
  /// handler.
  /// </summary>
  public static readonly DependencyProperty MouseDoubleClickProperty = DependencyProperty.RegisterAttached("MouseDoubleClick",
    typeof(ICommand),
    typeof(ContentCtrlAttach),
    new
      PropertyMetadata((sender, e) =>
                       {
                         if(!(sender is ContentControl control))
                           return;
                         // Unsubscribing first keeps a changed command from adding the handler
                         // twice; a null value leaves the handler removed.
                         control.MouseDoubleClick -= MouseDoubleClick;
                         if(e.NewValue != null)
                           control.MouseDoubleClick += MouseDoubleClick;
                       }));

  /// <summary>
  /// Uses the tunnelling preview event, which fires before the bubbling double-click.
  /// </summary>
  public static readonly DependencyProperty PreviewMouseDoubleClickProperty = DependencyProperty.RegisterAttached("PreviewMouseDoubleClick",
    typeof(ICommand),
    typeof(ContentCtrlAttach),
    new
      PropertyMetadata((sender, e) =>
                       {
                         if(!(sender is ContentControl control))
                           return;
                         control.PreviewMouseDoubleClick -= PreviewMouseDoubleClick;
                         if(e.NewValue != null)
                           control.PreviewMouseDoubleClick += PreviewMouseDoubleClick;
                       }));

  public static ICommand GetMouseDoubleClick(DependencyObject target)
  {
    if(target is null)
      throw new ArgumentNullException(nameof(target));
    return (ICommand)target.GetValue(MouseDoubleClickProperty);
  }

  public static void SetMouseDoubleClick(DependencyObject target, ICommand value)
  {
    if(target is null)
      throw new ArgumentNullException(nameof(target));
    target.SetValue(MouseDoubleClickProperty, value);
  }

  private static void MouseDoubleClick(object sender, MouseButtonEventArgs e)
  {
    if(!(sender is ContentControl control))
      return;
    // CanExecute is not consulted here, so only the command's own Execute checks apply; the event
    // args are the parameter, so a typed command needs T compatible with MouseButtonEventArgs.
    GetMouseDoubleClick(control)?.Execute(e);
  }

  public static ICommand GetPreviewMouseDoubleClick(DependencyObject target)
  {
    if(target is null)
      throw new ArgumentNullException(nameof(target));
    return (ICommand)target.GetValue(PreviewMouseDoubleClickProperty);
  }

  public static void SetPreviewMouseDoubleClick(DependencyObject target, ICommand value)
  {
    if(target is null)
      throw new ArgumentNullException(nameof(target));
    target.SetValue(PreviewMouseDoubleClickProperty, value);
  }

  private static void PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
  {
    if(!(sender is ContentControl control))
      return;
    // A null command leaves the event unhandled.
    GetPreviewMouseDoubleClick(control)?.Execute(e);
  }
}
