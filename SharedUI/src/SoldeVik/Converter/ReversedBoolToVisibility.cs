/*
 * Maps a bool to Collapsed when true and to Visible otherwise, the inverse of BoolToVisibility.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SharedUI.SoldeVik.Converter;

[ValueConversion(typeof(bool), typeof(Visibility))]
public class ReversedBoolToVisibility: IValueConverter
{
  private static ReversedBoolToVisibility _instance;

  public static ReversedBoolToVisibility Instance => _instance ??= new();

  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // Only an actual true hides the element; null and non-bool values stay Visible.
    return value is bool b && b ? Visibility.Collapsed : Visibility.Visible;
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // Hidden and Collapsed both map back to true.
    return value is Visibility v && v != Visibility.Visible;
  }
}
