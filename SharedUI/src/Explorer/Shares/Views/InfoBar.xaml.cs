using System.Windows;
using System.Windows.Controls;

namespace SharedUI.Explorer.Shares.Views
{
    /// <summary>
    /// Interaction logic for InfoBar.xaml
    /// </summary>
    public partial class InfoBar : ContentControl
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="InfoBar"/> class.
        /// </summary>
        public InfoBar()
        {
            InitializeComponent();
        }
    }
}
