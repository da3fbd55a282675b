/*
 * Shows an SdkUpdateModel in a window owned by the main window; clearing DataContext on closing
 * detaches the bindings from the model, which outlives the window.
 */
using System.ComponentModel;
using System.Windows;
using SharedUI.XControls;

namespace ADBOverlay.View.Update {
    /// <summary>
    /// Interaction logic for SdkUpdateWindow.xaml
    /// </summary>
    public partial class SdkUpdateWindow: GlassWindow {
        public SdkUpdateWindow(SdkUpdateModel model) : base()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Closing += (object? s, CancelEventArgs e) => DataContext = null;
            DataContext = model;
        }
    }
}
