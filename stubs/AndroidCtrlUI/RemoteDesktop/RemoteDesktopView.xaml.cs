/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the remote desktop view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.RemoteDesktop
{
    public partial class RemoteDesktopView : UserControl
    {
        public RemoteDesktopView()
        {
            InitializeComponent();
        }
    }
}
