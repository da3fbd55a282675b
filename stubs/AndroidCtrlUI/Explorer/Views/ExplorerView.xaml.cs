/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the device explorer view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Explorer.Views
{
    public partial class ExplorerView : UserControl
    {
        public ExplorerView()
        {
            InitializeComponent();
        }
    }
}
