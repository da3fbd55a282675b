using SharedUI.Explorer.Local.Models;
using SharedUI.Internal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace SharedUI.Explorer.Local.Views
{
    /// <summary>
    /// Interaction logic for TreeView.xaml
    /// </summary>
    public partial class TreeView : ContentControl
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="TreeView"/> class.
        /// </summary>
        public TreeView()
        {
            InitializeComponent();
        }
    }
}
