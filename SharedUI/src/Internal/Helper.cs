/*
 * Gathers shared helpers: keyboard modifier checks, a free copy-name search for files and folders,
 * icon lookup backed by BitmapStore and ImgConverter, localized string lookup and readable size
 * formatting. GetIcon caches only icons that can be shared, by root name or by file type and
 * extension, and builds per-item icons fresh on each call. ParseSize picks its unit from the
 * number of decimal digits in the value rather than by repeated division.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SharedUI.Explorer;
using SharedUI.Tools;

namespace SharedUI.Internal
{
    internal static class Helper
    {
        public static string BasePath { get; } = AppDomain.CurrentDomain.BaseDirectory;

        public static bool IsControlPressed => Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

        public static bool IsModifierKeyPressed => IsControlPressed || IsShiftPressed;

        public static bool IsShiftPressed => Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

        /// <summary>
        /// No byte order mark is emitted, so text written with this encoding starts directly with
        /// its content.
        /// </summary>
        public static Encoding UTF8 { get; } = new UTF8Encoding(false);

        /// <summary>
        /// Returns the path unchanged when nothing exists there. For an existing "report.txt" the
        /// base is "report" and the extension ".txt", and "report (1).txt", "report (2).txt" and so
        /// on are tried until one is free. An existing "report (3).txt" continues from "report
        /// (4).txt".
        /// </summary>
        public static string CheckFreeLocalPath(string localPath)
        {
            int c;
            string f;

            if (File.Exists(localPath))
            {
                FileInfo fi = new (localPath);
                // The base name ends at the first dot, so "archive.tar.gz" keeps ".tar.gz" as its
                // extension.
                f = fi.Name.Split('.')[0];

                string ext;
                int len = f.Length;
                ext = fi.Name[len..];

                (f, c) = GetCopyNum(f);
                while (File.Exists(localPath))
                {
                    localPath = Path.Combine(fi.DirectoryName, $"{f} ({c}){ext}");
                    c++;
                }
            }
            else if (Directory.Exists(localPath))
            {
                DirectoryInfo di = new (localPath);
                (f, c) = GetCopyNum(di.Name);
                // Folders use the whole name, dots included, and the search runs in the parent
                // directory.
                while (Directory.Exists(localPath))
                {
                    localPath = Path.Combine(di.Parent.FullName, $"{f} ({c})");
                    c++;
                }
            }
            return localPath;
        }

        public static BitmapSource GetIcon(ElementType id, string path, bool small = true)
        {
            BitmapSource image = null;

            // Only the three named roots get an icon, and any other root path returns null. They
            // are cached under fixed names, so the small flag does not separate their sizes.
            if (id == ElementType.Root)
            {
                if (path.EndsWith("Desktop", StringComparison.Ordinal))
                {
                    image = BitmapStore.Get(id, "Desktop", small);
                    if (image == null)
                    {
                        image = ImgConverter.IconToBitmapImage(Icons.OfPath(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)));
                        BitmapStore.Add(image, id, "Desktop", small);
                    }
                }
                else if (path.EndsWith("Libraries", StringComparison.Ordinal))
                {
                    image = BitmapStore.Get(id, "Libraries", small);
                    if (image == null)
                    {
                        image = ImgConverter.IconToBitmapImage(Icons.OfPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "Roaming", "Microsoft", "Windows", "Libraries")));
                        BitmapStore.Add(image, id, "Libraries", small);
                    }
                }
                else if (path == "Computer")
                {
                    image = BitmapStore.Get(id, "Computer", small);
                    if (image == null)
                    {
                        image = GetImage("fs/computer.ico");
                        BitmapStore.Add(image, id, "Computer", small);
                    }
                }
            }
            else if (id is ElementType.SymlinkFile or ElementType.Drive or ElementType.Directory or ElementType.SymlinkDirectory)
            {
                return ImgConverter.IconToBitmapImage(Icons.OfPath(path, small));
            }
            else if (!string.IsNullOrEmpty(path))
            {
                string[] ext = path.Split('.');

                // Files ending in cur, exe or ico can carry their own icon, so they bypass the
                // cache. The comparison is case-sensitive, so "SETUP.EXE" takes the cached path. A
                // path without a dot has a single split part and is cached too.
                if (ext.Length >= 2 && Array.Exists(IgnoreExt, element => element == ext[^1]))
                {
                    return ImgConverter.IconToBitmapImage(Icons.OfPath(path, small));
                }
                else
                {
                    // Cached icons are shared per type and extension as BitmapStore keys them, so
                    // the first file seen with an extension sets the icon for later files of that
                    // type.
                    image = BitmapStore.Get(id, path, small);
                    if (image == null)
                    {
                        image = ImgConverter.IconToBitmapImage(Icons.OfPath(path, small));
                        BitmapStore.Add(image, id, path, small);
                    }
                }
            }
            return image;
        }

        public static BitmapSource GetImage(string path)
        {
            try
            {
                // Looks the file up among the library's embedded resources under Resources/, and
                // either caught exception makes the result null.
                return new BitmapImage(new Uri("pack://application:,,,/SharedUI;component/Resources/" + path));
            }
            // Ignore, if image does not exists...
            catch (FileNotFoundException) {}
            catch (UriFormatException)    {}
            return null;
        }

        public static string GetString(string res)
        {
            // The key gets a fixed prefix and is lowercased for lookup, so
            // GetString("error_aero_glass") searches "sharedui_error_aero_glass". With no
            // application, or a missing or empty resource, the prefixed key itself comes back,
            // which leaves untranslated text visible.
            string x = $"sharedui_{res}";

            if (Application.Current?.TryFindResource(x.ToLowerInvariant())?.ToString() is string r && !string.IsNullOrEmpty(r))
            {
                // Resource text stores line breaks as a backslash followed by n, and they become
                // real newlines here.
                return r.Replace("\\n", "\n", StringComparison.Ordinal);
            }
            return x;
        }

        /// <summary>
        /// Appends part to the key, so ("day", 3) looks up "sharedui_day3".
        /// </summary>
        public static string GetString(string res, object part)
        {
            return GetString($"{res}{part}");
        }

        public static string ParseSize(string size, bool base1024 = true)
        {
            if (string.IsNullOrEmpty(size))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(size), typeof(string));
            }

            // Surrounding whitespace is ignored. Text that is not a whole long number, such as
            // "12.5", gives an empty string rather than an exception.
            if (!long.TryParse(size.Trim(), out long numOut))
            {
                return string.Empty;
            }
            return ParseSize(numOut, base1024);
        }

        public static string ParseSize(long size, bool base1024 = true)
        {
            // -1 stands for an unknown size and is shown as empty.
            if (size == -1)
            {
                return string.Empty;
            }

            double bs = size;
            // The digit count picks the unit, three digits per step. 1536 has four digits and,
            // with base 1024, gives 1536 / 1024 = "1.50 KiB", while 999 gives "999 Byte". Because
            // the cut is decimal, 1000 in base 1024 already shows "0.98 KiB". The decimal
            // separator follows the current culture.
            int strlen = $"{size}".Length;
            int f = base1024 ? 1024 : 1000;

            string h;
            if (strlen < 16)
            {
                if (strlen < 10)
                {
                    if (strlen < 4)
                    {
                        h = $"{bs} Byte";
                    }
                    else if (strlen < 7)
                    {
                        h = $"{bs / f:0.00}{(base1024 ? " KiB" : " KB")}";
                    }
                    else
                    {
                        h = $"{bs / f / f:0.00}{(base1024 ? " MiB" : " MB")}";
                    }
                }
                else
                {
                    if (strlen < 13)
                    {
                        h = $"{bs / f / f / f:0.00}{(base1024 ? " GiB" : " GB")}";
                    }
                    else
                    {
                        h = $"{bs / f / f / f / f:0.00}{(base1024 ? " TiB" : " TB")}";
                    }
                }
            }
            else
            {
                if (strlen < 21)
                {
                    if (strlen < 19)
                    {
                        h = $"{bs / f / f / f / f / f:0.00}{(base1024 ? " PiB" : " PB")}";
                    }
                    else
                    {
                        h = $"{bs / f / f / f / f / f / f:0.00}{(base1024 ? " EiB" : " EB")}";
                    }
                }
                else
                {
                    if (strlen < 24)
                    {
                        h = $"{bs / f / f / f / f / f / f / f:0.00}{(base1024 ? " ZiB" : " ZB")}";
                    }
                    else
                    {
                        h = $"{bs / f / f / f / f / f / f / f / f:0.00}{(base1024 ? " YiB" : " YB")}";
                    }
                }
            }
            // A minus sign counts toward the digit length and is then stripped, so -2048 prints as
            // "2.00 KiB".
            return h.Replace("-", "", StringComparison.Ordinal);
        }

        private static Tuple<string, int> GetCopyNum(string name)
        {
            // Matches a number in brackets at the very end: "Folder (2)" returns ("Folder", 3),
            // with the optional space before the bracket removed. A name without one, or with a
            // number too large for int, returns the name with 1.
            Match r = Regex.Match(name, @"\((?<NUM>[0-9]{1,})\)$");

            if (r.Success && int.TryParse(r.Groups["NUM"].Value, out int c))
            {
                return new Tuple<string, int>(Regex.Replace(name, @"\s{0,1}\(" + r.Groups["NUM"].Value + @"\)", ""), c + 1);
            }
            return new Tuple<string, int>(name, 1);
        }

        /// <summary>
        /// Lowercase extensions whose files get an individual, uncached icon in GetIcon.
        /// </summary>
        private static readonly string[] IgnoreExt = new string[] { "cur", "exe", "ico" };
    }
}
