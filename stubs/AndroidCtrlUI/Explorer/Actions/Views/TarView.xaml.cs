/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the tar view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Explorer.Actions.Views
{
    public partial class TarView : UserControl
    {
        public TarView()
        {
            InitializeComponent();
        }
    }
}
