/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the properties view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Explorer.Actions.Views
{
    public partial class PropertiesView : UserControl
    {
        public PropertiesView()
        {
            InitializeComponent();
        }
    }
}
