/*
 * Formats byte counts as readable sizes with Helper.ParseSize, for single or multi bindings; the
 * conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SharedUI.Internal;
using SharedUI.Tools;

namespace SharedUI.SoldeVik.Converter;

public class LongToSize: IMultiValueConverter, IValueConverter
{
  private static LongToSize _instance;

  public static LongToSize Instance => _instance ??= new();

  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // Wraps the single value so both binding kinds share one set of rules.
    return Convert(new[] { value }, targetType, parameter, culture);
  }

  public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
  {
    if(values == null)
      return null;
    // With two longs, for example 1536 and 1536, gives the ParseSize text plus " (1,536 bytes)",
    // grouped in the binding culture.
    if(values.Length > 1 && values[0] is long l1 && l1 >= 0 && values[1] is long l2)
      return Helper.ParseSize(l1, true) + " (" + l2.ToString("n0", culture) + " bytes)";
    // A negative first value or a missing second value falls through to the short form.
    if(values[0] is long l)
      return Helper.ParseSize(l, true);
    if(values[0] is string s)
      return Helper.ParseSize(s, true);
    // Null or any other type shows as an empty string.
    return string.Empty;
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    throw ExFactory.NotSupported("Cannot convert back");
  }

  public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
  {
    throw ExFactory.NotSupported("Cannot convert back");
  }
}
