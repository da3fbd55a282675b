using SharedUI.XControls;
using System.Windows;

namespace ADBOverlay.View.Update
{
    /// <summary>
    /// Logique d'intéraction pour UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : GlassWindow
    {
        /// <summary>
        /// Instance la fenêtre <c>UpdateWindow</c>
        /// </summary>
        /// <param name="model">Instance d'UpdateModel</param>
        public UpdateWindow(UpdateModel model)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Closing += (s, e) => DataContext = null;
            DataContext = model;
        }
    }
}
