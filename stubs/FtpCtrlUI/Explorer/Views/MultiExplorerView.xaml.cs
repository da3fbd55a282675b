/*
 * Stand-in for the outside FtpCtrlUI library: code-behind of the multi-connection explorer view.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.Explorer.Views
{
    public partial class MultiExplorerView : UserControl
    {
        public MultiExplorerView()
        {
            InitializeComponent();
        }
    }
}
