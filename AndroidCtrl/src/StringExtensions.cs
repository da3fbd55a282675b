using AndroidCtrl.ADB.Device.IO;

namespace AndroidCtrl;

/// <summary>Extensions on <see cref="string"/> for command lines.</summary>
internal static class StringExtensions
{
    /// <summary>
    /// Wraps one argument in double quotes for a shell or process command line, as <see cref="UPath.Quote(string, QuoteMode, bool)"/> does.
    /// </summary>
    /// <param name="str">The argument.</param>
    /// <param name="rmLB">Whether line breaks are removed.</param>
    public static string Quote(this string str, bool rmLB = true)
    {
        str ??= string.Empty;
        if (rmLB) str = str.Replace("\r", string.Empty, StringComparison.Ordinal).Replace("\n", string.Empty, StringComparison.Ordinal);
        return UPath.Quote(str, QuoteMode.QuoteAlways);
    }
}
