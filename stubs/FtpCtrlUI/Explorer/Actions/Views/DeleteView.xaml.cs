/*
 * Stand-in for the outside FtpCtrlUI library: code-behind of the Delete action view.
 */
using System.Windows.Controls;

namespace FtpCtrlUI.Explorer.Actions.Views
{
    public partial class DeleteView : UserControl
    {
        public DeleteView()
        {
            InitializeComponent();
        }
    }
}
