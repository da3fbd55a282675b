/*
 * The program's settings: sections of key/value strings in settings.json, kept in the folder of the
 * FTP configuration store, which MainModel creates first. The file is read on first access and
 * written by Save. Beside the values it holds the main window's placement and background and names
 * the cache folder that the SDK update and the Android editor use and MainModel clears on exit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using SharedUI.XControls;

namespace ADBOverlay.Internal {
    /// <summary>
    /// The application settings (singleton).
    /// </summary>
    public sealed class Settings {
        private static readonly Lazy<Settings> _instance = new(() => new Settings());

        private readonly object _sync = new();
        private readonly Dictionary<string, Dictionary<string, string>> _values;

        private Settings()
        {
            try {
                if (File.Exists(FilePath)) {
                    _values = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(FilePath));
                }
            }
            catch (IOException) {
            }
            catch (UnauthorizedAccessException) {
            }
            catch (JsonException) {
            }
            _values ??= new Dictionary<string, Dictionary<string, string>>();
        }

        public static Settings Instance => _instance.Value;

        /// <summary>
        /// The per-user folder of the settings and the log: the folder in which
        /// ConfigManager.Create("ADB-Overlay", …) keeps the FTP configuration.
        /// </summary>
        internal static string Folder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ADB-Overlay");

        private static string FilePath => Path.Combine(Folder, "settings.json");

        /// <summary>
        /// A folder of its own for temporary files; it is deleted with its content on exit.
        /// </summary>
        public string Cache { get; } = Path.Combine(Folder, "cache");

        /// <summary>
        /// The folder the APK installer's file dialog opened last.
        /// </summary>
        public string? LastDirectory {
            get => Get("main", "last-directory");
            set => Set("main", "last-directory", value);
        }

        /// <summary>
        /// The stored value, or null when the section or key is missing.
        /// </summary>
        public string? Get(string section, string key)
        {
            lock (_sync) {
                return _values.TryGetValue(section, out Dictionary<string, string>? s) && s.TryGetValue(key, out string? v) ? v : null;
            }
        }

        /// <summary>
        /// Stores a value in memory; null removes the key. Save writes it to disk.
        /// </summary>
        public void Set(string section, string key, string? value)
        {
            lock (_sync) {
                if (!_values.TryGetValue(section, out Dictionary<string, string>? s)) {
                    _values[section] = s = new Dictionary<string, string>();
                }
                if (value == null) {
                    _ = s.Remove(key);
                }
                else {
                    s[key] = value;
                }
            }
        }

        /// <summary>
        /// Writes all values to the settings file; a failure is logged and the values stay in memory.
        /// </summary>
        public void Save()
        {
            try {
                _ = Directory.CreateDirectory(Folder);
                lock (_sync) {
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(_values, new JsonSerializerOptions { WriteIndented = true }));
                }
            }
            catch (IOException e) {
                Helper.WriteLog(e.ToString(), "settings");
            }
            catch (UnauthorizedAccessException e) {
                Helper.WriteLog(e.ToString(), "settings");
            }
        }

        /// <summary>
        /// Stores the main window's state and, when it is in normal state, its bounds. A minimized
        /// window is stored as normal.
        /// </summary>
        public void SetCurrentWindowPosition()
        {
            if (Application.Current?.MainWindow is Window w) {
                WindowState state = w is GlassWindow g ? g.WindowState : w.WindowState;
                if (state == WindowState.Normal) {
                    Set("window", "left", w.Left.ToString(CultureInfo.InvariantCulture));
                    Set("window", "top", w.Top.ToString(CultureInfo.InvariantCulture));
                    Set("window", "width", w.Width.ToString(CultureInfo.InvariantCulture));
                    Set("window", "height", w.Height.ToString(CultureInfo.InvariantCulture));
                }
                Set("window", "state", (state == WindowState.Maximized ? state : WindowState.Normal).ToString());
            }
        }

        /// <summary>
        /// Stores the main window's background: the colour of a solid brush (its alpha is what the
        /// alpha slider changes) or the opacity of a tile brush.
        /// </summary>
        public void SetCurrentBackground()
        {
            if (Application.Current?.MainWindow is GlassWindow w) {
                if (w.Background is SolidColorBrush scb) {
                    Set("window", "background", scb.Color.ToString(CultureInfo.InvariantCulture));
                }
                else if (w.Background is TileBrush tb) {
                    Set("window", "background-opacity", tb.Opacity.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Applies the stored bounds and state to the main window; missing values keep the XAML ones.
        /// </summary>
        public void AlignWindow()
        {
            if (Application.Current?.MainWindow is Window w) {
                if (TryGetDouble("left", out double left) && TryGetDouble("top", out double top)) {
                    w.Left = left;
                    w.Top = top;
                }
                if (TryGetDouble("width", out double width) && TryGetDouble("height", out double height)) {
                    w.Width = width;
                    w.Height = height;
                }
                if (Enum.TryParse(Get("window", "state"), out WindowState state) && state == WindowState.Maximized) {
                    if (w is GlassWindow g) {
                        g.WindowState = state;
                    }
                    else {
                        w.WindowState = state;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the stored background colour or tile opacity to the main window.
        /// </summary>
        public void AlignBackground()
        {
            if (Application.Current?.MainWindow is GlassWindow w) {
                if (w.Background is TileBrush tb) {
                    if (TryGetDouble("background-opacity", out double opacity)) {
                        TileBrush b = tb.Clone();
                        b.Opacity = opacity;
                        w.Background = b;
                    }
                }
                else if (Get("window", "background") is string color) {
                    try {
                        w.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
                    }
                    catch (FormatException) {
                    }
                }
            }
        }

        private bool TryGetDouble(string key, out double value)
        {
            return double.TryParse(Get("window", key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) && !double.IsNaN(value);
        }
    }
}
