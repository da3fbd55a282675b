/*
 * Tells WPF that the default styles of this library's controls, such as GlassWindow's template,
 * are in Themes/Generic.xaml of this assembly; there are no per-theme dictionaries.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
