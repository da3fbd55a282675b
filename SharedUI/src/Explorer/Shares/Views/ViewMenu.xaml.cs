using SharedUI.Explorer.Shares.Models;
using System.Windows;
using System.Windows.Controls;

namespace SharedUI.Explorer.Shares.Views
{
    /// <summary>
    /// Interaction logic for ViewMenu.xaml
    /// </summary>
    public partial class ViewMenu : MenuItem
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ViewMenu"/> class.
        /// </summary>
        public ViewMenu()
        {
            InitializeComponent();
        }
    }
}
