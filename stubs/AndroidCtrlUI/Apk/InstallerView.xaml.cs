/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the APK installer view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Apk
{
    public partial class InstallerView : UserControl
    {
        public InstallerView()
        {
            InitializeComponent();
        }
    }
}
