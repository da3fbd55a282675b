/*
 * Stand-in for the outside FtpCtrlUI library: lets WPF find Themes/Generic.xaml, which maps each
 * model of this library to its view.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
