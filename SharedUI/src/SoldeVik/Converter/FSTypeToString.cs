/*
 * Turns an element type or file extension into a localized type label. Known drive and folder
 * kinds and some extensions get their own label, and images and other files get the upper-cased
 * extension plus a shared suffix.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;
using SharedUI.Internal;
using SharedUI.Tools;

namespace SharedUI.SoldeVik.Converter;

[ValueConversion(typeof(string), typeof(string))]
public class FSTypeToString: IValueConverter
{
  private static FSTypeToString _instance;

  public static FSTypeToString Instance => _instance ??= new();

  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    if(!(value is string etype) || string.IsNullOrEmpty(etype))
      return null;

    // Strips one leading dot, so ".pdf" and "pdf" are treated alike; a lone "." is kept.
    if(etype.StartsWith(".", StringComparison.Ordinal) && etype.Length > 1)
      etype = etype[1..];

    // Matched case-insensitively, but the key is built from etype as given, so "EXE" and "exe"
    // look up different keys.
    if(Regex.Match(etype, "^(directory|sdcard|mount|fixed|removable|cdrom)$", RegexOptions.Singleline | RegexOptions.IgnoreCase).Success)
      return Helper.GetString("stringconverter_", etype);
    if(Regex.Match(etype, "^(bat|exe|dll|lnk|pdf|rtf|xml)$", RegexOptions.Singleline | RegexOptions.IgnoreCase).Success)
      return Helper.GetString("stringconverter_", etype);
    // For example, ".png" becomes "PNG-" plus the "stringconverter_image" text.
    if(Regex.Match(etype, "^(bmp|gif|jpeg|jpg|png)$", RegexOptions.Singleline | RegexOptions.IgnoreCase).Success)
    {
      return etype.ToUpperInvariant() + "-" + Helper.GetString("stringconverter_image");
    }

    // Any other type, for example ".zip", becomes "ZIP-" plus the "stringconverter_file" text.
    return string.IsNullOrEmpty(etype)
             ? Helper.GetString("stringconverter_file")
             : etype.ToUpperInvariant() + "-" + Helper.GetString("stringconverter_file");
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    throw ExFactory.NotSupported("Cannot convert back");
  }
}
