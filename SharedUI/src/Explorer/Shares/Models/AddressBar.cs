using SharedUI.SoldeVik;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace SharedUI.Explorer.Shares.Models
{
    /// <summary>
    /// Represents an AddressBar.
    /// </summary>
    public sealed class AddressBar : SharedUI.Base.INotify
    {
        const int P_MAX = 100;

        readonly Action _navigateUp;
        readonly Action<string> _navigate;
        ICommand _iOnKeyDown = null;
        ICommand _iNavigate = null;

        /// <summary>
        /// Initialises a new instance of the <see cref="AddressBar"/> class.
        /// </summary>
        /// <param name="navigate"></param>
        /// <param name="navigateUp"></param>
        /// <param name="startPath"></param>
        public AddressBar(Action<string> navigate, Action navigateUp, string startPath) : this(navigate, navigateUp, startPath, null) { }
        /// <summary>
        /// Initialises a new instance of the <see cref="AddressBar"/> class.
        /// </summary>
        /// <param name="navigate"></param>
        /// <param name="navigateUp"></param>
        /// <param name="startPath"></param>
        public AddressBar(Action<string> navigate, Action navigateUp, string startPath, AddressBarSpecialFolderItem[] specialFolders)
        {
            _navigate = navigate; _navigateUp = navigateUp;

            Elements.Add(new AddressBarItem(startPath));
            _selectedItem = Elements[0];
            if (specialFolders?.Length > 0)
            {
                for (int i = 0; i < specialFolders.Length; i++)
                {
                    SpecialFolder.Add(specialFolders[i]);
                }
                _selectedSpecialFolder = SpecialFolder[0];
            }
        }

        /// <summary>
        /// Gets the <see cref="AddressBarItem"/> collection.
        /// </summary>
        public ObservableCollection<AddressBarItem> Elements { get; } = new ObservableCollection<AddressBarItem>();

        /// <summary>
        /// Gets the <see cref="AddressBarSpecialFolderItem"/> collection.
        /// </summary>
        public ObservableCollection<AddressBarSpecialFolderItem> SpecialFolder { get; } = new ObservableCollection<AddressBarSpecialFolderItem>();

        /// <summary>
        /// Gets or sets the current path.
        /// </summary>
        public string Path
        {
            get => _path;
            set
            {
                if (_path != value)
                {
                    _path = value;
                    OnPropertyChanged("Path");
                }
            }
        }
        string _path;

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public AddressBarItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (_selectedItem != value)
                {
                    if ((_selectedItem = value) != null)
                    {
                        _lPath = Elements.IndexOf(value);
                        _navigate(SelectedItem.Path);
                    }
                    OnPropertyChanged("SelectedItem");
                }
            }
        }
        int _lPath;
        AddressBarItem _selectedItem;
        AddressBarSpecialFolderItem _selectedSpecialFolder;

        /// <summary>
        /// Gets or sets the selected special item.
        /// </summary>
        public AddressBarSpecialFolderItem SelectedSpecialFolder
        {
            get => _selectedSpecialFolder;
            set
            {
                if (_selectedSpecialFolder != value)
                {
                    if ((_selectedSpecialFolder = value) != null)
                    {
                        _navigate(SelectedSpecialFolder.Path);
                    }
                    OnPropertyChanged("SelectedSpecialFolder");
                }
            }
        }

        /// <summary>
        /// Adds an <see cref="string"/> to the <see cref="Elements"/> 
        /// collection.
        /// </summary>
        /// <param name="path"></param>
        public void Add(string path)
        {
            if (!_histNav)
            {
                Elements.Insert(0, new AddressBarItem(path));
                SelectedItem = Elements[0];
                if (Elements.Count > P_MAX)
                {
                    Elements.RemoveAt(Elements.Count - 1);
                }
            }
        }
        bool _histNav = false;

        /// <summary>
        /// Navigate in the direction passed to <see cref="NavigationDirection"/>.
        /// </summary>
        /// <param name="direction"></param>
        public void Navigate(NavigationDirection direction)
        {
            switch (direction)
            {
                case NavigationDirection.Backward:
                    {
                        _histNav = true;
                        if ((_lPath + 1) < Elements.Count)
                        {
                            _lPath++;
                            SelectedItem = Elements[_lPath];
                        }
                        _histNav = false;
                        break;
                    }
                case NavigationDirection.Forward:
                    {
                        _histNav = true;
                        if ((_lPath - 1) >= 0)
                        {
                            _lPath--;
                            SelectedItem = Elements[_lPath];
                        }
                        _histNav = false;
                        break;
                    }
                case NavigationDirection.Up:
                    {
                        _navigateUp();
                        break;
                    }
                default: { break; }
            }
        }

        /// <summary>
        /// Represents an Command <see cref="ICommand"/> to use as KeyDown handling
        /// in <see cref="Views.AddressBarExtended"/>.
        /// </summary>
        public ICommand IOnKeyDown
        {
            get
            {
                return _iOnKeyDown ?? (_iOnKeyDown = new UICommand<System.Windows.Input.KeyEventArgs>((p) =>
                {
                    if (p.Key == Key.Enter)
                    {
                        _navigate(Path);
                    }
                }));
            }
        }

        /// <summary>
        /// Represents an Command <see cref="ICommand"/> to use as navigation
        /// handling in <see cref="Views.AddressBarExtended"/>.
        /// </summary>
        public ICommand INavigate
        {
            get
            {
                return _iNavigate ?? (_iNavigate = new UICommand<NavigationDirection>((p) =>
                {
                    Navigate(p);

                }, (p) =>
                {
                    return (p == NavigationDirection.Up && Path != "/" && Path != "[Device]" && Path != "Computer")
                    ? true : (p == NavigationDirection.Backward && _lPath < (Elements.Count - 1)) ? true :
                    (p == NavigationDirection.Forward && _lPath > 0) ? true : false;
                }));
            }
        }
    }
}
