namespace SharedUI.Explorer.Shares.Models
{
    /// <summary>
    /// Represents a <see cref="AddressBar"/> element.
    /// </summary>
    public sealed class AddressBarItem : SharedUI.Base.INotify
    {
        bool _isSelected;

        /// <summary>
        /// Initialises a new instance of the <see cref="AddressBarItem"/> class.
        /// </summary>
        /// <param name="path"></param>
        public AddressBarItem(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Gets the <see cref="string"/> path.
        /// </summary>
        public string Path { get; }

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
