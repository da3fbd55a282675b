using SharedUI.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DRAWING = System.Drawing;

namespace SharedUI.Explorer.Local
{
    /// <summary>
    /// Represents the explorer view.
    /// </summary>
    public partial class ExplorerView : ContentControl
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ExplorerView"/> class.
        /// </summary>
        public ExplorerView()
        {
            InitializeComponent();
        }
    }
}
