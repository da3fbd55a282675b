/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the battery monitor view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Battery
{
    public partial class MonitorView : UserControl
    {
        public MonitorView()
        {
            InitializeComponent();
        }
    }
}
