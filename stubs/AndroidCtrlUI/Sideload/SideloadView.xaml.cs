/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the sideload view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Sideload
{
    public partial class SideloadView : UserControl
    {
        public SideloadView()
        {
            InitializeComponent();
        }
    }
}
