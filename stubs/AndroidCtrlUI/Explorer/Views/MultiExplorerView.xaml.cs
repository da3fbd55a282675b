/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the multi-device explorer view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Explorer.Views
{
    public partial class MultiExplorerView : UserControl
    {
        public MultiExplorerView()
        {
            InitializeComponent();
        }
    }
}
