/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the edit view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Explorer.Actions.Views
{
    public partial class EditView : UserControl
    {
        public EditView()
        {
            InitializeComponent();
        }
    }
}
