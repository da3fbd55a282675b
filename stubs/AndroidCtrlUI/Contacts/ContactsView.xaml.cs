/*
 * Stands in for the outside AndroidCtrlUI library: code-behind of the contacts view.
 */
using System.Windows.Controls;

namespace AndroidCtrlUI.Contacts
{
    public partial class ContactsView : UserControl
    {
        public ContactsView()
        {
            InitializeComponent();
        }
    }
}
