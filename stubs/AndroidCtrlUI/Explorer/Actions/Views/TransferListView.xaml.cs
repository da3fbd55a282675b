/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the transfer list view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Explorer.Actions.Views
{
    public partial class TransferListView : UserControl
    {
        public TransferListView()
        {
            InitializeComponent();
        }
    }
}
