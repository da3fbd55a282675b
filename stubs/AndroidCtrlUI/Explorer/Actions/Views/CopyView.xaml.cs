/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the copy view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Explorer.Actions.Views
{
    public partial class CopyView : UserControl
    {
        public CopyView()
        {
            InitializeComponent();
        }
    }
}
