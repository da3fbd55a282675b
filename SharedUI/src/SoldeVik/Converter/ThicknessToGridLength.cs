/*
 * Picks one side of a Thickness as a pixel GridLength, so a grid row or column can follow a margin
 * or border width.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SharedUI.Tools;

namespace SharedUI.SoldeVik.Converter;

public class ThicknessToGridLength: IMultiValueConverter
{
  private static ThicknessToGridLength _instance;

  public static ThicknessToGridLength Instance => _instance ??= new();

  public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
  {
    // Needs exactly two values with a Thickness first; anything else yields the default
    // GridLength.
    if(values == null || values.Length != 2 || !(values[0] is Thickness t))
      return default(GridLength);
    // The side name must match exactly and is case-sensitive; for example, Thickness(4,2,8,0) with
    // "Right" gives an 8-pixel length.
    switch(values[1] as string)
    {
      case "Left": return new GridLength(t.Left);
      case "Top": return new GridLength(t.Top);
      case "Right": return new GridLength(t.Right);
      case "Bottom": return new GridLength(t.Bottom);
      default: return default(GridLength);
    }
  }

  public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
  {
    throw ExFactory.NotSupported("Cannot convert back");
  }
}
