/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the delete view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Explorer.Actions.Views
{
    public partial class DeleteView : UserControl
    {
        public DeleteView()
        {
            InitializeComponent();
        }
    }
}
