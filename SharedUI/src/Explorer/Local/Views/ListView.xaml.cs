using SharedUI.Explorer.Local.Models;
using SharedUI.Internal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SharedUI.Explorer.Local.Views
{
    /// <summary>
    /// Interaction logic for ListView.xaml
    /// </summary>
    public partial class ListView : ContentControl
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ListView"/> class.
        /// </summary>
        public ListView()
        {
            InitializeComponent();
        }
    }
}
