/*
 * Stands in for the outside AndroidCtrlUI library. Switches the library's texts (keys
 * "androidctrlui_*") between English and German by merging its dictionaries into the application's
 * resources: English always, German on top for any "de-*" key. The explorer is built on SharedUI,
 * whose texts are switched along with them.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace AndroidCtrlUI.Tools
{
    public static class Language
    {
        private static readonly ResourceDictionary deDE = new() { Source = new Uri("pack://application:,,,/AndroidCtrlUI;component/Language/de-DE.xaml") };

        private static readonly ResourceDictionary enEN = new() { Source = new Uri("pack://application:,,,/AndroidCtrlUI;component/Language/en-EN.xaml") };

        public static void Set(string langkey)
        {
            Add(enEN);
            Clean(deDE);

            if (Regex.IsMatch(langkey ?? string.Empty, "de-.*", RegexOptions.IgnoreCase))
                Add(deDE);

            SharedUI.Tools.Language.Set(langkey ?? string.Empty);
        }

        private static void Add(ResourceDictionary res)
        {
            if (!Application.Current.Resources.MergedDictionaries.Contains(res))
                Application.Current.Resources.MergedDictionaries.Add(res);
        }

        private static void Clean(ResourceDictionary res)
        {
            if (Application.Current.Resources.MergedDictionaries.Contains(res))
                Application.Current.Resources.MergedDictionaries.Remove(res);
        }
    }
}
