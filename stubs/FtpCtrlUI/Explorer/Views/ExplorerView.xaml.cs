/*
 * Stand-in for the outside FtpCtrlUI library: code-behind of the FTP explorer view.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.Explorer.Views
{
    public partial class ExplorerView : UserControl
    {
        public ExplorerView()
        {
            InitializeComponent();
        }
    }
}
