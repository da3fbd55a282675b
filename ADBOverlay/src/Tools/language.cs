/*
 * Switches the WPF application's string resources between English and German by merging shared
 * ResourceDictionary instances into Application.Current.Resources, then passes the same culture
 * key on to the FTP and Android UI libraries. AutoLoad calls Set with the current UI culture name,
 * and Set needs Application.Current to exist.
 */
using SharedUI.Internal;
using SharedUI.Tools;
using System;
using System.Windows;
using System.Threading;
using System.Text.RegularExpressions;
using AndroidCtrlUI.Tools;
using FtpCtrlUI.Tools;

namespace ADBOverlay.Tools
{
    public static class Language
    {
        private static readonly ResourceDictionary deDE = new ResourceDictionary { Source = new Uri("pack://application:,,,/Language/de-DE.xaml") };

        private static readonly ResourceDictionary enEN = new ResourceDictionary { Source = new Uri("pack://application:,,,/Language/en-EN.xaml") };

        public static void AutoLoad()
        {
            Language.Set(Thread.CurrentThread.CurrentUICulture.Name);
        }

        public static void Set(string langkey)
        {
            // English is always merged as the fallback, and German is removed first. When German
            // is added again it sits last, so its keys win over English in lookups.
            Language.Add(Language.enEN);
            Language.Clean(Language.deDE);

            // The pattern is not anchored, so any key that contains "de-" in any case, such as
            // "de-AT" or "DE-CH", selects German.
            if (Regex.IsMatch(langkey, "de-.*", RegexOptions.IgnoreCase))
            {
                Language.Add(Language.deDE);
            }

            FtpCtrlUI.Tools.Language.Set(langkey);
            AndroidCtrlUI.Tools.Language.Set(langkey);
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
