/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the shell view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Shell
{
    public partial class ShellView : UserControl
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
