/*
 * Stand-in for the outside FtpCtrlUI library: code-behind of the Properties action view.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.Explorer.Actions.Views
{
    public partial class PropertiesView : UserControl
    {
        public PropertiesView()
        {
            InitializeComponent();
        }
    }
}
