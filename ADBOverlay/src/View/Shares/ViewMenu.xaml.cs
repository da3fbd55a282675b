using System.Windows.Controls;

namespace ADBOverlay.View.Shares
{
    /// <summary>
    /// Logique d'interaction pour ViewMenu.xaml
    /// </summary>
    public partial class ViewMenu : MenuItem
    {
        public ViewMenu()
        {
            InitializeComponent();
        }
    }
}
