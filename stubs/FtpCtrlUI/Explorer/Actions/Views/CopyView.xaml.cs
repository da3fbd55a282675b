/*
 * Stand-in for the outside FtpCtrlUI library: code-behind of the Copy action view.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.Explorer.Actions.Views
{
    public partial class CopyView : UserControl
    {
        public CopyView()
        {
            InitializeComponent();
        }
    }
}
