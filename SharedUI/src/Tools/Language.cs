/*
 * Switches interface text between English and German by merging static resource dictionaries into
 * the application's resources. English is always merged as the base. German, when chosen, is
 * merged after it so its entries take precedence. Application.Current must exist.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace SharedUI.Tools
{
    public static class Language
    {
        private static readonly ResourceDictionary deDE = new ()
        {
            Source = new Uri("pack://application:,,,/SharedUI;component/Language/de-DE.xaml")
        };

        private static readonly ResourceDictionary enEN = new ()
        {
            Source = new Uri("pack://application:,,,/SharedUI;component/Language/en-EN.xaml")
        };

        public static void AutoLoad()
        {
            Set(Thread.CurrentThread.CurrentUICulture.Name);
        }

        public static void Set(string langkey)
        {
            // Setup default
            Add(enEN);

            // Ensure the system language
            Clean(deDE);

            // German is removed first so a repeated call re-adds it after English, keeping it
            // later in the list. The pattern is unanchored and case-insensitive, so "de-DE" and
            // "DE-ch" match, while a bare "de" stays English.
            if (Regex.IsMatch(langkey, "de-.*", RegexOptions.IgnoreCase))
            {
                Add(deDE);
            }
        }

        private static void Add(ResourceDictionary res)
        {
            if (!Application.Current.Resources.MergedDictionaries.Contains(res))
            {
                Application.Current.Resources.MergedDictionaries.Add(res);
            }
        }

        private static void Clean(ResourceDictionary res)
        {
            if (Application.Current.Resources.MergedDictionaries.Contains(res))
            {
                Application.Current.Resources.MergedDictionaries.Remove(res);
            }
        }
    }
}
