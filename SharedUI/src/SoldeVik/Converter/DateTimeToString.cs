/*
 * Formats a DateTime for display using a format string stored under the "datetime" key; the
 * conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SharedUI.Internal;
using SharedUI.Tools;

namespace SharedUI.SoldeVik.Converter;

[ValueConversion(typeof(DateTime), typeof(string))]
public sealed class DateTimeToString: IValueConverter
{
  private static DateTimeToString _instance;

  public static DateTimeToString Instance => _instance ??= new();

  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // Null or a non-DateTime value shows as an empty string.
    if(!(value is DateTime dt))
      return string.Empty;
    // InvariantCulture means month and day names do not follow the user's culture.
    return dt.ToString(Helper.GetString("datetime"), CultureInfo.InvariantCulture);
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    throw ExFactory.NotSupported("Cannot convert back");
  }
}
