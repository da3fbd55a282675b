/*
 * Stand-in for the outside FtpCtrlUI library: the info bar of the FTP file list. Icons come from
 * SharedUI's file-type icons: a folder icon for folders, the icon of the extension for files.
 */
using System.Globalization;
using System.Windows.Media.Imaging;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.SoldeVik.Converter;

namespace FtpCtrlUI.Explorer.Models
{
    public sealed class InfoBar : InfoBarBase<ListView, ListViewItem>
    {
        internal InfoBar(ListView listView) : base(listView)
        {
        }

        protected override BitmapSource GetIcon(string path) => GetIcon(ElementType.Directory, path, false);

        protected override BitmapSource GetIcon(ElementType type, string path, bool small)
        {
            // Remote folders have no local counterpart; the temporary folder gives the folder icon.
            string local = type == ElementType.File ? path : System.IO.Path.GetTempPath();
            return FSItemToBitmapSource.Instance.Convert(new object[] { type == ElementType.File ? type : ElementType.Directory, local, small }, typeof(BitmapSource), null, CultureInfo.InvariantCulture) as BitmapSource;
        }
    }
}
