using System.Windows;
using System.Windows.Media.Imaging;

namespace SharedUI.Explorer.Shares.Models
{
    /// <summary>
    /// Represents a <see cref="AddressBar"/> special element.
    /// </summary>
    public sealed class AddressBarSpecialFolderItem : SharedUI.Base.INotify
    {
        bool _isSelected;

        /// <summary>
        /// Initialises a new instance of the <see cref="AddressBarSpecialFolderItem"/> class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="path"></param>
        /// <param name="icon"></param>
        public AddressBarSpecialFolderItem(string name, string path, BitmapSource icon)
        {
            Name = name;
            Path = path;
            Icon = icon;
        }

        /// <summary>
        /// Gets the <see cref="string"/> name.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Gets the <see cref="string"/> path.
        /// </summary>
        public string Path { get; }
        /// <summary>
        /// Gets the <see cref="BitmapSource"/> icon.
        /// </summary>
        public BitmapSource Icon { get; }

        /// <summary>
        /// Gets or sets a <see cref="bool"/>.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
