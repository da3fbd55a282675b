/*
 * Adds a bindable dependency property that copies each new FlowDocument into the RichTextBox's
 * Document.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SharedUI.SoldeVik.Behaviors;

public sealed class BindableRichTextBox: RichTextBox
{
  /// <summary>
  /// The registered name matches the BindDocument wrapper, so XAML bindings and GetValue/SetValue
  /// refer to the same property.
  /// </summary>
  public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("BindDocument", typeof(FlowDocument),
    typeof(BindableRichTextBox),
    new
      FrameworkPropertyMetadata((sender, e) =>
                                {
                                  // A null value is ignored, so clearing the binding leaves the
                                  // current document shown.
                                  if(!(sender is RichTextBox _rtb) || e.NewValue == null)
                                    return;
                                  _rtb.Document = (FlowDocument)e.NewValue;
                                }));

  public FlowDocument BindDocument
  {
    get => (FlowDocument)GetValue(DocumentProperty);
    set => SetValue(DocumentProperty, value);
  }
}
