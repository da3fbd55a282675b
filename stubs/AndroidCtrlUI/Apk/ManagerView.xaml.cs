/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the APK manager view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Apk
{
    public partial class ManagerView : UserControl
    {
        public ManagerView()
        {
            InitializeComponent();
        }
    }
}
