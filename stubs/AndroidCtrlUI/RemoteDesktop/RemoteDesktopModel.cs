/*
 * Stands in for the outside AndroidCtrlUI library. The remote desktop of a device: AndroidCtrl's
 * framebuffer streams the screen and each frame is copied into a WriteableBitmap; mouse clicks on the
 * picture become taps, drags become swipes and keys become key events, all written into one open
 * device shell ("input tap / swipe / keyevent"). The hardware buttons are sent as key events.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Input;
using AndroidCtrl.ADB.Device.Screen;
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrlUI.Internal;
using SharedUI.Base;
using SharedUI.SoldeVik;
using Res = AndroidCtrlUI.Properties.Resources;

namespace AndroidCtrlUI.RemoteDesktop
{
    public sealed class RemoteDesktopModel : INotify, IDisposable
    {
        private bool _disposed;
        private int _pending;
        private string _status;
        private WriteableBitmap _screen;
        private IFramebuffer _framebuffer;
        private IShell _shell;
        private Point _down;
        private int _downTime;
        private ICommand _iStart;
        private ICommand _iStop;
        private ICommand _iKey;
        private ICommand _iOnMouseDown;
        private ICommand _iOnMouseUp;
        private ICommand _iOnKeyDown;

        private readonly IADBClient _client;
        private readonly SynchronizationContext _context;

        public RemoteDesktopModel(IDeviceInfo device)
        {
            Device = device;
            _client = Clients.Get(device);
            _context = SynchronizationContext.Current;
            Start();
        }

        public IDeviceInfo Device { get; }

        /// <summary>Gets the latest screen frame.</summary>
        public WriteableBitmap Screen
        {
            get => _screen;
            private set { _screen = value; OnPropertyChanged(); }
        }

        /// <summary>Gets whether the screen is streamed.</summary>
        public bool IsRunning => _framebuffer?.IsAlive == true && !_framebuffer.IsPaused;

        /// <summary>Gets the frames per second of the stream.</summary>
        public int FPS => _framebuffer?.FPS ?? 0;

        public string Status
        {
            get => _status;
            private set { if (_status != value) { _status = value; OnPropertyChanged(); } }
        }

        public ICommand IStart => _iStart ??= new UICommand(p => Start(), p => !IsRunning);

        public ICommand IStop => _iStop ??= new UICommand(p => { _framebuffer?.Pause(); Notify(); }, p => IsRunning);

        /// <summary>Sends a hardware button: "back", "home", "apps", "power", "volup", "voldown" or "menu".</summary>
        public ICommand IKey => _iKey ??= new UICommand<string>(p =>
        {
            AKey key = p switch
            {
                "back" => AKey.KeyBack,
                "home" => AKey.KeyHome,
                "apps" => AKey.KeyAppSwitch,
                "power" => AKey.KeyPower,
                "volup" => AKey.KeyVolumeUp,
                "voldown" => AKey.KeyVolumeDown,
                "menu" => AKey.KeyMenu,
                _ => AKey.KeyUnknown,
            };
            if (key != AKey.KeyUnknown && Shell() is IShell shell)
                shell.SendKeyEvent(key);
        });

        /// <summary>Mouse press on the screen picture: remembers where and when.</summary>
        public ICommand IOnMouseDown => _iOnMouseDown ??= new UICommand<MouseButtonEventArgs>(p =>
        {
            if (p.Source is FrameworkElement element)
            {
                _down = p.GetPosition(element);
                _downTime = p.Timestamp;
                element.Focus();
            }
        });

        /// <summary>Mouse release: a tap where it was pressed, or a swipe from there to here.</summary>
        public ICommand IOnMouseUp => _iOnMouseUp ??= new UICommand<MouseButtonEventArgs>(p =>
        {
            if (p.Source is not FrameworkElement element || _framebuffer?.BufferInfo == null || Shell() is not IShell shell)
                return;

            Point up = p.GetPosition(element);
            (int x, int y) from = ToDevice(_down, element), to = ToDevice(up, element);

            if (Math.Abs(up.X - _down.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(up.Y - _down.Y) < SystemParameters.MinimumVerticalDragDistance)
                shell.SendTap(from.x, from.y);
            else
                shell.SendSwipe(from.x, from.y, to.x, to.y, Math.Max(p.Timestamp - _downTime, 1));
        });

        /// <summary>Key press on the screen: sent as the matching Android key (WPF key map).</summary>
        public ICommand IOnKeyDown => _iOnKeyDown ??= new UICommand<KeyEventArgs>(p =>
        {
            if (Shell() is IShell shell)
            {
                Key key = p.Key == Key.System ? p.SystemKey : p.Key;
                shell.SendMappedKeyEvent((int)key, KeyMap.WPF,
                    Keyboard.Modifiers.HasFlag(ModifierKeys.Alt), Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
                p.Handled = true;
            }
        });

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;

            if (_framebuffer != null)
            {
                _framebuffer.Updated -= OnUpdated;
                _framebuffer.Dispose();
            }
            _shell?.Dispose();
        }

        private void Start()
        {
            if (_framebuffer == null)
            {
                _framebuffer = _client?.GetFramebuffer();
                if (_framebuffer == null)
                {
                    Status = Res.GetString("remotedesktop_no_framebuffer");
                    return;
                }
                _framebuffer.Updated += OnUpdated;
                _framebuffer.Stopped += (s, e) => Clients.Post(_context, Notify);
            }

            Status = _framebuffer.Start() ? null : Res.GetString("remotedesktop_no_framebuffer");
            Notify();
        }

        private void Notify()
        {
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(FPS));
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>Gets the input shell, opening it on first use.</summary>
        private IShell Shell()
        {
            if (_shell == null || _shell.HasExited)
            {
                _shell?.Dispose();
                _shell = _client?.GetShell();
                if (_shell != null && !_shell.Start())
                {
                    _shell.Dispose();
                    _shell = null;
                }
            }
            return _shell;
        }

        private (int, int) ToDevice(Point point, FrameworkElement element)
        {
            IFramebufferInfo info = _framebuffer.BufferInfo;
            return ((int)(point.X * info.Width / Math.Max(element.ActualWidth, 1)),
                    (int)(point.Y * info.Height / Math.Max(element.ActualHeight, 1)));
        }

        /// <summary>Copies a new frame (worker thread) and shows it on the UI thread; frames coming while one is shown are dropped.</summary>
        private void OnUpdated(object sender, EventArgs e)
        {
            IFramebufferInfo info = _framebuffer?.BufferInfo;
            if (info == null || _disposed || Interlocked.Exchange(ref _pending, 1) == 1)
                return;

            PixelFormat format;
            bool swap = false;
            switch (info.ColorFormat)
            {
                case ColorFormat.RGBA8888:
                case ColorFormat.RGBX8888:
                    format = PixelFormats.Bgra32;
                    swap = true;
                    break;
                case ColorFormat.BGRA8888:
                    format = PixelFormats.Bgra32;
                    break;
                case ColorFormat.RGB888:
                    format = PixelFormats.Bgr24;
                    swap = true;
                    break;
                case ColorFormat.BGR565:
                    format = PixelFormats.Bgr565;
                    break;
                default:
                    Interlocked.Exchange(ref _pending, 0);
                    return;
            }

            byte[] pixels = new byte[info.Size];
            _framebuffer.CopyPixelBuffer(pixels, swap);

            Clients.Post(_context, () =>
            {
                int width = (int)info.Width, height = (int)info.Height;
                if (!_disposed && width > 0 && height > 0)
                {
                    if (Screen == null || Screen.PixelWidth != width || Screen.PixelHeight != height || Screen.Format != format)
                        Screen = new WriteableBitmap(width, height, 96, 96, format, null);

                    int stride = pixels.Length / height;
                    Screen.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
                    OnPropertyChanged(nameof(FPS));
                }
                Interlocked.Exchange(ref _pending, 0);
            });
        }
    }
}
