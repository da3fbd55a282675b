/*
 * Typeover for ForceOverride: before a key that types a character, the character after the caret
 * is selected, so the typed one replaces it instead of being inserted. Keys with Ctrl or Alt,
 * editing and navigation keys, an existing selection and the end of a line are left alone.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SharedUI.SoldeVik.Behaviors;
public sealed partial class TextBoxAttach
{
    private static void OnForceOverride(object sender, KeyEventArgs e)
    {
        if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) != 0)
            return;
        if (e.Key is not (Key.Space or (>= Key.D0 and <= Key.Z) or (>= Key.NumPad0 and <= Key.Divide) or (>= Key.Oem1 and <= Key.Oem102)))
            return;

        if (sender is TextBox textBox)
        {
            if (textBox.SelectionLength == 0 && textBox.CaretIndex < textBox.Text.Length && textBox.Text[textBox.CaretIndex] is not ('\r' or '\n'))
                textBox.Select(textBox.CaretIndex, 1);
        }
        else if (sender is RichTextBox richTextBox && richTextBox.Selection.IsEmpty)
        {
            TextPointer caret = richTextBox.CaretPosition;
            TextPointer? next = caret.GetNextInsertionPosition(LogicalDirection.Forward);
            if (next != null && new TextRange(caret, next).Text is { Length: 1 } text && text[0] is not ('\r' or '\n'))
                richTextBox.Selection.Select(caret, next);
        }
    }
}
