using SharedUI.Explorer.Shares.Models;
using System.Windows;
using System.Windows.Controls;

namespace SharedUI.Explorer.Shares.Views
{
    /// <summary>
    /// Interaction logic for AddressBarExtended.xaml
    /// </summary>
    public partial class AddressBarExtended : ContentControl
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="AddressBarExtended"/> class.
        /// </summary>
        public AddressBarExtended()
        {
            InitializeComponent();
        }
    }
}
