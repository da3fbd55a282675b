/*
 * Chooses a file-system icon from a multi-binding whose first value is the element kind, second a
 * name or path string, and optional third a size flag; the conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SharedUI.Explorer;
using SharedUI.Internal;
using SharedUI.Tools;

namespace SharedUI.SoldeVik.Converter;

public class FSItemToBitmapSource: IMultiValueConverter
{
  private static FSItemToBitmapSource _instance;

  public static FSItemToBitmapSource Instance => _instance ??= new();

  public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
  {
    // Returns null unless values[0] is an ElementType and values[1] is a non-empty string.
    if(values == null || values.Length < 2 || !(values[1] is string _str) || string.IsNullOrEmpty(_str) || !(values[0] is ElementType el))
      return null;
    // The flag is parsed from its text, so both a bool and a "False" string work; without exactly
    // three values, or if parsing fails, the large icon is used.
    if(values.Length != 3 || !bool.TryParse(values[2]?.ToString(), out bool large))
      return Helper.GetIcon(el, _str, true);
    return Helper.GetIcon(el, _str, large);
  }

  public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
  {
    throw ExFactory.NotSupported("Cannot convert back");
  }
}
