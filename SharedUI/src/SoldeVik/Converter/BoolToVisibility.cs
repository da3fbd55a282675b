/*
 * Maps a bool to Visible or Collapsed, with a shared instance for XAML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SharedUI.SoldeVik.Converter;

[ValueConversion(typeof(bool), typeof(Visibility))]
public class BoolToVisibility: IValueConverter
{
  private static BoolToVisibility _instance;

  public static BoolToVisibility Instance => _instance ??= new();

  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // Null or any non-bool value gives Collapsed.
    return value is bool b && b ? Visibility.Visible : Visibility.Collapsed;
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // Only Visible maps back to true; Hidden and Collapsed both give false.
    return value is Visibility.Visible;
  }
}
