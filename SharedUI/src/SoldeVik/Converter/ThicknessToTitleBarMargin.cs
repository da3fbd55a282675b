/*
 * Reduces a Thickness to its horizontal parts for a title-bar margin; the conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SharedUI.Tools;

namespace SharedUI.SoldeVik.Converter;

[ValueConversion(typeof(Thickness), typeof(Thickness))]
public class ThicknessToTitleBarMargin: IValueConverter
{
  private static ThicknessToTitleBarMargin _instance;

  public static ThicknessToTitleBarMargin Instance => _instance ??= new();

  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // For example, (8,4,8,4) becomes (8,0,8,0); a non-Thickness value gives a zero margin.
    return value is not Thickness t ? new Thickness(0d) : new Thickness(t.Left, 0, t.Right, 0);
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    throw ExFactory.NotSupported("Cannot convert back");
  }
}
