/*
 * Stands in for the outside AndroidCtrlUI library. Tells WPF that the library's generic theme
 * dictionary (Themes/Generic.xaml, the views of its models) is in this assembly.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
