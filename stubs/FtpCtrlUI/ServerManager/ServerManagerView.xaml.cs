/*
 * Stand-in for the outside FtpCtrlUI library: code-behind of the server manager view.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.ServerManager
{
    public partial class ServerManagerView : UserControl
    {
        public ServerManagerView()
        {
            InitializeComponent();
        }
    }
}
