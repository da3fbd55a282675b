/*
 * Builds a borderless WPF window that draws its own chrome from a template and fakes maximizing by
 * sizing the real window to the work area. OnApplyTemplate connects the named template parts to
 * handlers for dragging, edge resizing, the three buttons and the icon's system menu, and it hooks
 * up the optional transparency slider. The new WindowState property hides Window.WindowState. With
 * _oldState, _tmpMetrics and _defaultMetrics it decides which bounds come back after a maximize,
 * restore or minimize, so the underlying window stays Normal whenever it shows as maximized.
 * Background and the slider keep each other in step, and _noAlphaSlide stops the slider's own
 * writes from echoing back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SharedUI.Tools;
using SharedUI.Internal;
using Hex = AndroidCtrl.Tools.Hex;

namespace SharedUI.XControls
{
    [TemplatePart(Name = "PART_AlphaChannelSlider", Type = typeof(Slider))]
    [TemplatePart(Name = "PART_ButtonClose", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ButtonMaximize", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ButtonMinimize", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Resizer", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_TitleBar", Type = typeof(FrameworkElement))]
    public class GlassWindow : Window
    {
        /// <summary>
        /// Mouse position relative to the window, recorded when a title-bar drag starts; MoveWindow
        /// shifts the window so this point stays under the cursor.
        /// </summary>
        private Point _offset;
        /// <summary>
        /// Bounds to put back when the window returns from minimized: the work-area rectangle if it
        /// was minimized while maximized, otherwise the normal bounds.
        /// </summary>
        private Rect _tmpMetrics;
        /// <summary>
        /// Bounds of the window in its normal state, saved before maximizing or minimizing and
        /// reapplied when WindowState is set to Normal.
        /// </summary>
        private Rect _defaultMetrics;
        /// <summary>
        /// State held by the new WindowState property just before the last maximize or minimize,
        /// used to return to that state after a minimize.
        /// </summary>
        private WindowState _oldState;
        /// <summary>
        /// True except while AlphaChannelManipulator is writing Background, so the Background
        /// setter only re-syncs the slider for changes that come from elsewhere.
        /// </summary>
        private bool _noAlphaSlide = true;

        /// <summary>
        /// Maps the names of children of PART_Resizer to their resize cursors; children with other
        /// names get no handlers. Resize also reads these names, using the Left/Right endings and
        /// the Top/Bottom prefixes, so a corner such as "TopLeft" resizes both axes.
        /// </summary>
        private static readonly Dictionary<string, Cursor> _resizerParts = new()
        {
        // Make sure cursors are from http://msdn.microsoft.com/en-us/library/system.windows.input.cursors_members(v=VS.100).aspx, otherwise this will result in a runtime error
        { "TopLeft", Cursors.SizeNWSE },
        { "Top", Cursors.SizeNS },
        { "TopRight", Cursors.SizeNESW },
        { "Left", Cursors.SizeWE },
        { "Right", Cursors.SizeWE },
        { "BottomLeft", Cursors.SizeNESW },
        { "Bottom", Cursors.SizeNS },
        { "BottomRight", Cursors.SizeNWSE },
    };

        #region Dependency Properties
        public static readonly DependencyProperty AlphaChannelSliderBackgroundProperty =
            DependencyProperty.Register(nameof(AlphaChannelSliderBackground), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#8071B0F1"))));

        public static readonly DependencyProperty AlphaChannelSliderBorderBrushProperty =
            DependencyProperty.Register(nameof(AlphaChannelSliderBorderBrush), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF71B0F1"))));

        public static readonly DependencyProperty AlphaChannelSliderForegroundProperty =
            DependencyProperty.Register(nameof(AlphaChannelSliderForeground), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF71B0F1"))));

        /// <summary>
        /// Hides Window.Background as a separate property. The constructor sets the inherited one,
        /// and the slider and the glass fallback work on this one.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00526F8D"))));

        public static readonly DependencyProperty CloseButtonBackgroundProperty =
            DependencyProperty.Register(nameof(CloseButtonBackground), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#90BD0000"))));

        public static readonly DependencyProperty CloseButtonBorderBrushProperty =
            DependencyProperty.Register(nameof(CloseButtonBorderBrush), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFBD0000"))));

        public static readonly DependencyProperty CloseButtonForegroundProperty =
            DependencyProperty.Register(nameof(CloseButtonForeground), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF71B0F1"))));

        public static readonly DependencyProperty GlassFallbackProperty =
            DependencyProperty.Register(nameof(GlassFallback), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF526F8D"))));

        /// <summary>
        /// The default is read from GlassHelper once, when the static fields are initialized, and
        /// the CLR wrapper only exposes a getter.
        /// </summary>
        public static readonly DependencyProperty HasDWMSupportProperty =
            DependencyProperty.Register(nameof(HasDWMSupport), typeof(bool), typeof(GlassWindow),
                new PropertyMetadata(GlassHelper.IsWindowsVistaTo7));

        public static readonly DependencyProperty MaximizeButtonBackgroundProperty =
            DependencyProperty.Register(nameof(MaximizeButtonBackground), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9071B0F1"))));

        public static readonly DependencyProperty MaximizeButtonBorderBrushProperty =
            DependencyProperty.Register(nameof(MaximizeButtonBorderBrush), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF71B0F1"))));

        public static readonly DependencyProperty MaximizeButtonForegroundProperty =
            DependencyProperty.Register(nameof(MaximizeButtonForeground), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF71B0F1"))));

        public static readonly DependencyProperty MinimizeButtonBackgroundProperty =
            DependencyProperty.Register(nameof(MinimizeButtonBackground), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9071B0F1"))));

        public static readonly DependencyProperty MinimizeButtonBorderBrushProperty =
            DependencyProperty.Register(nameof(MinimizeButtonBorderBrush), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF71B0F1"))));

        public static readonly DependencyProperty MinimizeButtonForegroundProperty =
            DependencyProperty.Register(nameof(MinimizeButtonForeground), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF71B0F1"))));

        public static readonly DependencyProperty ResizeBorderThicknessProperty =
            DependencyProperty.Register(nameof(ResizeBorderThickness), typeof(Thickness), typeof(GlassWindow),
                new PropertyMetadata(new Thickness(2)));

        /// <summary>
        /// Hides Window.ResizeMode: the constructor sets the inherited property to CanMinimize,
        /// while this one defaults to CanResize. In this class only InitWindowMove reads it, to
        /// decide whether a double-click may toggle maximize.
        /// </summary>
        public static readonly new DependencyProperty ResizeModeProperty =
            DependencyProperty.Register(nameof(ResizeMode), typeof(ResizeMode), typeof(GlassWindow),
                new PropertyMetadata(ResizeMode.CanResize));

        public static readonly DependencyProperty TitleBackgroundProperty =
            DependencyProperty.Register(nameof(TitleBackground), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"))));

        public static readonly DependencyProperty TitleForegroundProperty =
            DependencyProperty.Register(nameof(TitleForeground), typeof(Brush), typeof(GlassWindow),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"))));

        public static readonly DependencyProperty UseAlphaChannelSliderProperty =
            DependencyProperty.Register(nameof(UseAlphaChannelSlider), typeof(bool), typeof(GlassWindow),
                new PropertyMetadata(false));

        public static readonly DependencyProperty UseAutoColorAlignProperty =
            DependencyProperty.Register(nameof(UseAutoColorAlign), typeof(bool), typeof(GlassWindow),
                new PropertyMetadata(false));

        /// <summary>
        /// Hides Window.WindowState. Values set through XAML go straight to SetValue and bypass the
        /// CLR setter, which is why the Loaded handler applies the initial Maximized or Minimized
        /// state itself.
        /// </summary>
        public static readonly new DependencyProperty WindowStateProperty =
            DependencyProperty.Register(nameof(WindowState), typeof(WindowState), typeof(GlassWindow),
                new PropertyMetadata(WindowState.Normal));
        #endregion

        /// <summary>
        /// Holds the handlers added through the new Loaded event, so they run only after the base
        /// Loaded handler below has applied state, icon and colours.
        /// </summary>
        private event RoutedEventHandler? _loaded;

        /// <summary>
        /// Points the default style key at this type, so the window takes its look from the
        /// GlassWindow template and not from Window's.
        /// </summary>
        static GlassWindow()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GlassWindow), new FrameworkPropertyMetadata(typeof(GlassWindow)));
        }

        public GlassWindow()
        {
            // Sets the inherited Window.Background, which is distinct from the Background property
            // this class declares.
            base.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#01000000"));
            BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9071B0F1"));
            BorderThickness = new Thickness(6, 0, 6, 6);
            base.ResizeMode = ResizeMode.CanMinimize;
            // No system chrome: the template supplies the title bar, buttons and resize edges.
            WindowStyle = WindowStyle.None;

            if (GlassHelper.IsWindows8To10)
            {
                // AllowsTransparency can only be set before the window is shown, so it is decided
                // here in the constructor.
                AllowsTransparency = true;
            }

            // Runs once the window has loaded, when RestoreBounds reflects the real placement, and
            // seeds both saved rectangles with it.
            base.Loaded += (s, e) =>
            {
                _oldState = WindowState;
                _tmpMetrics = RestoreBounds;
                _defaultMetrics = RestoreBounds;

                // A Maximized value from XAML only reached the dependency property, so the window
                // is sized to the work area here. A Minimized value minimizes the real window, and
                // _oldState is set to Normal so a later restore comes back in normal state.
                if (WindowState == WindowState.Maximized)
                {
                    SetMetrics(SystemParameters.WorkArea);
                }
                else if (WindowState == WindowState.Minimized)
                {
                    _oldState = WindowState.Normal;
                    base.WindowState = WindowState.Minimized;
                }

                if (Icon == null)
                {
                    // Falls back to the icon taken from the running executable's path when none
                    // was set.
                    Icon = ImgConverter.IconToBitmapImage(Icons.OfPath(Environment.ProcessPath, true, true, false));
                }

                if (UseAutoColorAlign)
                {
                    AlignColorsToMainWindow();
                }
                
                // Re-raises Loaded to subscribers of the new event, with this window as the
                // source.
                _loaded?.Invoke(this, new RoutedEventArgs(e.RoutedEvent, this));
            };

            // Restores from minimized. Minimizing sets base.WindowState before the dependency
            // property is updated, so this handler sees the old value and does nothing. When the
            // user later restores the window from the taskbar, the property still reads Minimized,
            // and the handler puts back _oldState and the _tmpMetrics bounds.
            StateChanged += (s, e) =>
            {
                if (WindowState is WindowState.Minimized)
                {
                    WindowState = _oldState;
                    SetMetrics(_tmpMetrics);
                }
            };
        }

        public Brush AlphaChannelSliderBackground
        {
            get { return (Brush)GetValue(AlphaChannelSliderBackgroundProperty); }
            set { SetValue(AlphaChannelSliderBackgroundProperty, value); }
        }

        public Brush AlphaChannelSliderBorderBrush
        {
            get { return (Brush)GetValue(AlphaChannelSliderBorderBrushProperty); }
            set { SetValue(AlphaChannelSliderBorderBrushProperty, value); }
        }

        public Brush AlphaChannelSliderForeground
        {
            get { return (Brush)GetValue(AlphaChannelSliderForegroundProperty); }
            set { SetValue(AlphaChannelSliderForegroundProperty, value); }
        }

        /// <summary>
        /// Any outside assignment also refreshes the slider's range and position. Writes from the
        /// slider itself skip this because _noAlphaSlide is false during them.
        /// </summary>
        public new Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set
            {
                SetValue(BackgroundProperty, value);
                if (_noAlphaSlide) { AlphaChannelSliderHook(true); }
            }
        }

        public Brush CloseButtonBackground
        {
            get { return (Brush)GetValue(CloseButtonBackgroundProperty); }
            set { SetValue(CloseButtonBackgroundProperty, value); }
        }

        public Brush CloseButtonBorderBrush
        {
            get { return (Brush)GetValue(CloseButtonBorderBrushProperty); }
            set { SetValue(CloseButtonBorderBrushProperty, value); }
        }

        public Brush CloseButtonForeground
        {
            get { return (Brush)GetValue(CloseButtonForegroundProperty); }
            set { SetValue(CloseButtonForegroundProperty, value); }
        }

        public Brush GlassFallback
        {
            get { return (Brush)GetValue(GlassFallbackProperty); }
            set { SetValue(GlassFallbackProperty, value); }
        }

        public bool HasDWMSupport => (bool)GetValue(HasDWMSupportProperty);

        public Brush MaximizeButtonBackground
        {
            get { return (Brush)GetValue(MaximizeButtonBackgroundProperty); }
            set { SetValue(MaximizeButtonBackgroundProperty, value); }
        }

        public Brush MaximizeButtonBorderBrush
        {
            get { return (Brush)GetValue(MaximizeButtonBorderBrushProperty); }
            set { SetValue(MaximizeButtonBorderBrushProperty, value); }
        }

        public Brush MaximizeButtonForeground
        {
            get { return (Brush)GetValue(MaximizeButtonForegroundProperty); }
            set { SetValue(MaximizeButtonForegroundProperty, value); }
        }

        public Brush MinimizeButtonBackground
        {
            get { return (Brush)GetValue(MinimizeButtonBackgroundProperty); }
            set { SetValue(MinimizeButtonBackgroundProperty, value); }
        }

        public Brush MinimizeButtonBorderBrush
        {
            get { return (Brush)GetValue(MinimizeButtonBorderBrushProperty); }
            set { SetValue(MinimizeButtonBorderBrushProperty, value); }
        }

        public Brush MinimizeButtonForeground
        {
            get { return (Brush)GetValue(MinimizeButtonForegroundProperty); }
            set { SetValue(MinimizeButtonForegroundProperty, value); }
        }

        public Thickness ResizeBorderThickness
        {
            get { return (Thickness)GetValue(ResizeBorderThicknessProperty); }
            set { SetValue(ResizeBorderThicknessProperty, value); }
        }

        public new ResizeMode ResizeMode
        {
            get { return (ResizeMode)GetValue(ResizeModeProperty); }
            set { SetValue(ResizeModeProperty, value); }
        }

        public Brush TitleBackground
        {
            get { return (Brush)GetValue(TitleBackgroundProperty); }
            set { SetValue(TitleBackgroundProperty, value); }
        }

        public Brush TitleForeground
        {
            get { return (Brush)GetValue(TitleForegroundProperty); }
            set { SetValue(TitleForegroundProperty, value); }
        }

        public bool UseAlphaChannelSlider
        {
            get { return (bool)GetValue(UseAlphaChannelSliderProperty); }
            set { SetValue(UseAlphaChannelSliderProperty, value); }
        }

        public bool UseAutoColorAlign
        {
            get { return (bool)GetValue(UseAutoColorAlignProperty); }
            set { SetValue(UseAutoColorAlignProperty, value); }
        }

        /// <summary>
        /// Emulates the window states around a real window that stays Normal while maximized. Every
        /// branch ends by storing the requested value in the dependency property, and handlers that
        /// run before that still see the previous state.
        /// </summary>
        public new WindowState WindowState
        {
            get { return (WindowState)GetValue(WindowStateProperty); }
            set
            {
                if (value is WindowState.Maximized)
                {
                    // Saves the normal bounds only when coming from Normal. Maximizing an already
                    // maximized window therefore keeps the bounds it had before the first
                    // maximize.
                    if ((_oldState = (WindowState)GetValue(WindowStateProperty)) is WindowState.Normal)
                    {
                        _defaultMetrics = RestoreBounds;
                    }
                    // The real window stays Normal and is stretched over the work area, so the
                    // custom chrome and the resize logic keep working.
                    base.WindowState = WindowState.Normal;
                    SetMetrics(SystemParameters.WorkArea);
                }
                else if (value is WindowState.Minimized)
                {
                    if ((_oldState = (WindowState)GetValue(WindowStateProperty)) is WindowState.Normal)
                    {
                        _defaultMetrics = RestoreBounds;
                    }
                    else
                    {
                        // Coming from the emulated maximized state, RestoreBounds is the work-area
                        // rectangle, so that is what comes back after the minimize ends.
                        _tmpMetrics = RestoreBounds;
                    }
                    base.WindowState = value;
                }
                else if (value is WindowState.Normal)
                {
                    // Both saved rectangles get the normal bounds, so a later minimize and restore
                    // from Normal returns to the same place.
                    _tmpMetrics = _defaultMetrics;
                    SetMetrics(_defaultMetrics);
                    base.WindowState = value;
                }
                SetValue(WindowStateProperty, value);
            }
        }

        public bool IsGlassLoaded { get; private set; }

        /// <summary>
        /// Copies the brushes from the application's main window when it is a GlassWindow;
        /// otherwise nothing changes. Background goes through its setter, so the slider re-syncs to
        /// the copied brush.
        /// </summary>
        public void AlignColorsToMainWindow()
        {
            if (Application.Current.MainWindow is GlassWindow mw)
            {
                AlphaChannelSliderBackground = mw.AlphaChannelSliderBackground;
                AlphaChannelSliderBorderBrush = mw.AlphaChannelSliderBorderBrush;
                AlphaChannelSliderForeground = mw.AlphaChannelSliderForeground;
                Background = mw.Background;
                BorderBrush = mw.BorderBrush;
                CloseButtonBackground = mw.CloseButtonBackground;
                CloseButtonBorderBrush = mw.CloseButtonBorderBrush;
                CloseButtonForeground = mw.CloseButtonForeground;
                Foreground = mw.Foreground;
                GlassFallback = mw.GlassFallback;
                MaximizeButtonBackground = mw.MaximizeButtonBackground;
                MaximizeButtonBorderBrush = mw.MaximizeButtonBorderBrush;
                MaximizeButtonForeground = mw.MaximizeButtonForeground;
                MinimizeButtonBackground = mw.MinimizeButtonBackground;
                MinimizeButtonBorderBrush = mw.MinimizeButtonBorderBrush;
                MinimizeButtonForeground = mw.MinimizeButtonForeground;
            }
        }

        [SuppressMessage("Style", "IDE0078:Using Pattern Matching", Justification = "<Pending>")]
        [SuppressMessage("Style", "IDE0046:Convert to conditional expression", Justification = "<Pending>")]
        public override void OnApplyTemplate()
        {
            // First hook, so no handler needs removing before the slider is attached.
            AlphaChannelSliderHook(false);

            if (GetTemplateChild("PART_Resizer") is Grid resizerContainer)
            {
                foreach (var obj in resizerContainer.Children)
                {
                    // Each named edge gets its cursor and three handlers: button down captures the
                    // mouse, movement resizes, and button up releases the capture.
                    if (obj is FrameworkElement r && _resizerParts.ContainsKey(r.Name))
                    {
                        r.Cursor = _resizerParts[r.Name];
                        r.PreviewMouseLeftButtonDown += InitResize;
                        r.PreviewMouseLeftButtonUp += EndCapture;
                        r.PreviewMouseMove += Resize;
                    }
                }
            }

            if (GetTemplateChild("PART_ButtonClose") is Button Close)
            {
                Close.Click += BtnClose;
            }

            if (GetTemplateChild("PART_ButtonMaximize") is Button Maximize)
            {
                Maximize.Click += BtnMaximize;
            }

            if (GetTemplateChild("PART_ButtonMinimize") is Button Minimize)
            {
                Minimize.Click += BtnMinimize;
            }

            if (GetTemplateChild("PART_TitleBar") is FrameworkElement Title)
            {
                // Left-button-down handlers run in the order added: the move and double-click
                // handling runs first, then the icon handling, which only acts when the click
                // landed on an Image.
                Title.PreviewMouseLeftButtonDown += InitWindowMove;
                Title.PreviewMouseLeftButtonDown += OnIconMouseLeftButtonDown;
                Title.PreviewMouseLeftButtonUp += EndCapture;
                Title.PreviewMouseRightButtonUp += OnIconMouseRightButtonUp;
                Title.PreviewMouseMove += MoveWindow;
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Subscribes before base initialization so that SourceInitialized, raised once the native
        /// window handle exists, reaches OnSourceInitialized.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            SourceInitialized += OnSourceInitialized;
            base.OnInitialized(e);
        }

        /// <summary>
        /// Glass needs the native handle, so it is attached here. If attaching fails, the window
        /// shows the GlassFallback brush and IsGlassLoaded stays false.
        /// </summary>
        private void OnSourceInitialized(object? sender, EventArgs e)
        {
            if (GlassHelper.AttachTo(this))
            {
                IsGlassLoaded = true;
            }
            else
            {
                Background = GlassFallback;
            }
        }

        /// <summary>
        /// Redirects a maximize done by the system, for example through the system menu, into the
        /// emulated maximize. The real window is then set back to Normal and sized to the work
        /// area, and StateChanged is not raised for that step.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            if (base.WindowState is WindowState.Maximized)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                base.OnStateChanged(e);
            }
        }

        [SuppressMessage("Minor Code Smell", "S3264:Events should be invoked", Justification = "<Pending>")]
        public new event RoutedEventHandler? Loaded { add => _loaded += value; remove { if (_loaded is not null) { _loaded -= value; } } }

        /// <summary>
        /// Syncs the slider's range and position with the current Background: 0–255 for the alpha
        /// byte of a SolidColorBrush, 0–1 for a TileBrush's Opacity; other brush types keep the
        /// current range. With rehook true the handler is removed first, so setting Value does not
        /// feed back into Background and the handler is not attached twice.
        /// </summary>
        private void AlphaChannelSliderHook(bool rehook)
        {
            if (GetTemplateChild("PART_AlphaChannelSlider") is Slider alphaChannelSlider)
            {
                if (rehook)
                {
                    alphaChannelSlider.ValueChanged -= AlphaChannelManipulator;
                }
                if (Background is SolidColorBrush)
                {
                    alphaChannelSlider.Minimum = 0;
                    alphaChannelSlider.Maximum = 255;
                }
                else if (Background is TileBrush)
                {
                    alphaChannelSlider.Minimum = 0;
                    alphaChannelSlider.Maximum = 1;
                }
                // Setting Value here raises ValueChanged; the handler is added only afterwards.
                alphaChannelSlider.Value = GetAlphaChannel(Background);
                alphaChannelSlider.ValueChanged += AlphaChannelManipulator;
            }
        }

        [SuppressMessage("Style", "IDE0046:Convert to conditional expression", Justification = "<Pending>")]
        private void AlphaChannelManipulator(object s, RoutedPropertyChangedEventArgs<double> e)
        {
            // Clearing the flag makes the Background setter skip re-syncing the slider while this
            // method replaces the brush.
            _noAlphaSlide = false;
            var val = e.NewValue;
            if (Background is SolidColorBrush scb && val >= 0 && val <= 255)
            {
                // The invariant form of a SolidColorBrush is "#AARRGGBB"; dropping "#" leaves
                // eight hex digits. For example, with "#80FF0000" and the slider at 200, the byte
                // (byte)200 goes to Hex.FromBytes, and the new brush is that text followed by
                // "FF0000". The fraction is cut off, so 199.7 becomes 199.
                var str = scb.ToString(CultureInfo.InvariantCulture);
                var hex = str[1..];
                var newAlpha = Hex.FromBytes(new byte[] { (byte)e.NewValue });
                if (hex.Length is 8)
                {
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString($"#{newAlpha}{hex[2..]}"));
                }
                else if (hex.Length is 6)
                {
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString($"#{newAlpha}{hex}"));
                }
                else if (hex.Length is 3)
                {
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString($"#{newAlpha}{hex}{hex}"));
                }
            }
            else if (Background is TileBrush tb && val >= 0 && val <= 100)
            {
                // For image or other tile brushes the slider value becomes the brush's Opacity
                // directly.
                tb.Opacity = e.NewValue;
            }
            _noAlphaSlide = true;
        }

        [SuppressMessage("Style", "IDE0045:Convert to conditional expression", Justification = "<Pending>")]
        private static double GetAlphaChannel(Brush brush)
        {
            if (brush is SolidColorBrush scb)
            {
                var str = scb.ToString(CultureInfo.InvariantCulture);
                var hex = str[1..];
                if (hex.Length is 8)
                {
                    return Hex.ToBytes(hex[..2])[0];
                }
            }
            else if (brush is TileBrush tb)
            {
                return tb.Opacity;
            }
            return 0;
        }

        /// <summary>
        /// Places the real window at the rectangle's position first, then applies its size.
        /// </summary>
        private void SetMetrics(Rect m)
        {
            Left = m.Left;
            Top = m.Top;
            Width = m.Width;
            Height = m.Height;
        }

        private void BtnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Toggles between the emulated maximized state and the saved normal bounds.
        /// </summary>
        private void BtnMaximize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState is WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void BtnMinimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Ends the capture taken by InitResize or InitWindowMove on the element that got the
        /// button press.
        /// </summary>
        private void EndCapture(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement obj)
            {
                obj.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Captures the mouse on the edge, so movement keeps arriving after the pointer leaves the
        /// thin strip during a fast drag.
        /// </summary>
        private void InitResize(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement obj)
            {
                obj.CaptureMouse();
            }
        }

        /// <summary>
        /// Records the grab point and captures the mouse for dragging. A double-click outside the
        /// icon toggles maximize only when the new ResizeMode allows resizing and the window is not
        /// a tool window. The double-click is marked handled in every case, so later handlers along
        /// the route skip it.
        /// </summary>
        private void InitWindowMove(object sender, MouseButtonEventArgs e)
        {
            _offset = e.GetPosition(this);
            if (e.OriginalSource is FrameworkElement obj)
            {
                obj.CaptureMouse();
            }
            if (e.ClickCount == 2 && e.OriginalSource is not Image)
            {
                if (ResizeMode is not ResizeMode.NoResize and not ResizeMode.CanMinimize && WindowStyle is not WindowStyle.ToolWindow)
                {
                    if (WindowState is WindowState.Maximized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    else
                    {
                        WindowState = WindowState.Maximized;
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves the window by the distance the pointer moved from the grab point. For example,
        /// grabbed at (100, 10) and now at (105, 12), the delta is (-5, -2), so Left grows by 5 and
        /// Top by 2. The pointer is then back at (100, 10) relative to the window.
        /// </summary>
        private void MoveWindow(object sender, MouseEventArgs e)
        {
            if (e.LeftButton is MouseButtonState.Pressed && e.OriginalSource is FrameworkElement)
            {
                var animationDelta = _offset - e.GetPosition(this);

                // While emulated maximized, the window leaves that state when either delta reaches
                // the system drag distance. It then drops to its normal bounds and is moved in the
                // same event.
                if (WindowState is WindowState.Maximized)
                {
                    if (Math.Abs(animationDelta.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(animationDelta.Y) >= SystemParameters.MinimumVerticalDragDistance)
                    {
                        WindowState = WindowState.Normal;
                    }
                }
                if (WindowState is not WindowState.Maximized)
                {
                    Left -= animationDelta.X;
                    Top -= animationDelta.Y;
                }
            }
        }

        /// <summary>
        /// Pointer coordinates are relative to the window's top-left corner. Left and top edges
        /// move the origin and shrink the size by the pointer offset; right and bottom edges set
        /// the size to the pointer position. The sizes never go below MinWidth or MinHeight.
        /// Nothing happens while the window is maximized.
        /// </summary>
        private void Resize(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement r && WindowState is not WindowState.Maximized && e.LeftButton is MouseButtonState.Pressed)
            {
                var currentWidth = e.GetPosition(this).X;
                var currentHeight = e.GetPosition(this).Y;

                if (r.Name.EndsWith("Left", StringComparison.Ordinal))
                {
                    // Example: Width 400 and the pointer 10 to the left of the window (x = -10)
                    // moves Left by -10 and makes Width 410. When the new width would not exceed
                    // MinWidth, Width is clamped and Left stays where it is.
                    if (Width - currentWidth > MinWidth)
                    {
                        Left += currentWidth;
                        Width -= currentWidth;
                    }
                    else
                    {
                        Width = MinWidth;
                    }
                }
                if (r.Name.StartsWith("Top", StringComparison.Ordinal))
                {
                    if (Height - currentHeight > MinHeight)
                    {
                        Top += currentHeight;
                        Height -= currentHeight;
                    }
                    else
                    {
                        Height = MinHeight;
                    }
                }
                if (r.Name.EndsWith("Right", StringComparison.Ordinal))
                {
                    // Example: the pointer at x = 450 makes the window 450 wide, as long as that
                    // is above MinWidth.
                    if (currentWidth > MinWidth)
                    {
                        Width = currentWidth;
                    }
                    else
                    {
                        Width = MinWidth;
                    }
                }
                if (r.Name.StartsWith("Bottom", StringComparison.Ordinal))
                {
                    if (currentHeight > MinHeight)
                    {
                        Height = currentHeight;
                    }
                    else
                    {
                        Height = MinHeight;
                    }
                }
            }
        }

        [SuppressMessage("Code Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        private void OnIconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Image)
            {
                if (e.ClickCount is 2)
                {
                    Close();
                    return;
                }
                // The menu position is taken in window coordinates, then converted to screen
                // coordinates for ShowSystemMenu.
                SystemCommands.ShowSystemMenu(this, PointToScreen(new Point(BorderThickness.Left, ((FrameworkElement)GetTemplateChild("PART_TitleBar")).ActualHeight)));
            }
        }

        [SuppressMessage("Code Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        private void OnIconMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Image)
            {
                SystemCommands.ShowSystemMenu(this, PointToScreen(new Point(BorderThickness.Left, ((FrameworkElement)GetTemplateChild("PART_TitleBar")).ActualHeight)));
            }
        }
    }
}
