/*
 * Stands in for the outside AndroidCtrlUI library. The info bar of a device's file list: selection,
 * sizes, dates and counts come from SharedUI's InfoBarBase; icons are the shell icons SharedUI's
 * FSItemToBitmapSource gives for the item's type and name.
 */
using System.Globalization;
using System.Windows.Media.Imaging;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.SoldeVik.Converter;

namespace AndroidCtrlUI.Explorer.Models
{
    public sealed class InfoBar : InfoBarBase<ListView, ListViewItem>
    {
        internal InfoBar(ListView listView) : base(listView)
        {
        }

        protected override BitmapSource GetIcon(string path) =>
            GetIcon(path == Explorer.DEVICE ? ElementType.Mount : ElementType.Directory, path, false);

        protected override BitmapSource GetIcon(ElementType type, string path, bool small) =>
            string.IsNullOrEmpty(path) ? null
                : FSItemToBitmapSource.Instance.Convert(new object[] { type, path, small }, typeof(BitmapSource), null, CultureInfo.InvariantCulture) as BitmapSource;
    }
}
