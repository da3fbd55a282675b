using SharedUI.Explorer.Base;
using SharedUI.Internal;
using System.Windows.Media.Imaging;

namespace SharedUI.Explorer.Local.Models
{
    /// <summary>
    /// Represents the info bar of the local explorer.
    /// </summary>
    public sealed class InfoBar : InfoBarBase<ListView, ListViewItem>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="InfoBar"/> class.
        /// </summary>
        /// <param name="listView"></param>
        public InfoBar(ListView listView) : base(listView) 
        {
            LocationIcon = Helper.GetIcon(ElementType.Root, "Computer", true);
        }

        /// <summary>
        /// Gets the <see cref="BitmapSource"/> icon by the <see cref="string"/> path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected override BitmapSource GetIcon(string path)
        {
            if(string.IsNullOrEmpty(path)) { return null; }
            return path == "Computer" ? Helper.GetIcon(ElementType.Root, "Computer", true) :
                Helper.GetIcon(ElementType.Directory, path, false);
        }

        /// <summary>
        /// Gets the <see cref="BitmapSource"/> icon to thr passed <see cref="ElementType"/>.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="path"></param>
        /// <param name="small"></param>
        /// <returns></returns>
        protected override BitmapSource GetIcon(ElementType type, string path, bool small)
        {
            return string.IsNullOrEmpty(path) ? null : Helper.GetIcon(type, path, small);
        }
    }
}
