using System.Globalization;
using System.Text;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using static System.FormattableString;

namespace AndroidCtrl.ADB.Device.Settings;

public class ContentProvider
{
    internal readonly IADBClient _adb;

    internal ContentProvider(IADBClient adb)
    {
        _adb = adb;
    }

    public bool Insert(SettingsNamespace ns, string name, bool value)
    {
        // A URI that fails to parse returns false without running any command.
        return Uri.TryCreate("content://settings/" + ns.GetEnumString(), UriKind.Absolute, out var uri) &&
               Insert(uri, new ContentBinding<string>("name", name), new ContentBinding<bool>("value", value ? "true" : "false"));
    }

    public bool Insert(SettingsNamespace ns, string name, string value)
    {
        return Uri.TryCreate("content://settings/" + ns.GetEnumString(), UriKind.Absolute, out var uri) &&
               Insert(uri, new ContentBinding<string>("name", name), new ContentBinding<string>("value", value));
    }

    public bool Insert(SettingsNamespace ns, string name, int value)
    {
        return Uri.TryCreate("content://settings/" + ns.GetEnumString(), UriKind.Absolute, out var uri) &&
               Insert(uri, new ContentBinding<string>("name", name), new ContentBinding<int>("value", value.ToString(NumberFormatInfo.InvariantInfo)));
    }

    public bool Insert(SettingsNamespace ns, string name, long value)
    {
        return Uri.TryCreate("content://settings/" + ns.GetEnumString(), UriKind.Absolute, out var uri) &&
               Insert(uri, new ContentBinding<string>("name", name), new ContentBinding<long>("value", value.ToString(NumberFormatInfo.InvariantInfo)));
    }

    public bool Insert(SettingsNamespace ns, string name, float value)
    {
        return Uri.TryCreate("content://settings/" + ns.GetEnumString(), UriKind.Absolute, out var uri) &&
               Insert(uri, new ContentBinding<string>("name", name), new ContentBinding<float>("value", value.ToString(NumberFormatInfo.InvariantInfo)));
    }

    public bool Insert(SettingsNamespace ns, string name, double value)
    {
        return Uri.TryCreate("content://settings/" + ns.GetEnumString(), UriKind.Absolute, out var uri) &&
               Insert(uri, new ContentBinding<string>("name", name), new ContentBinding<double>("value", value.ToString(NumberFormatInfo.InvariantInfo)));
    }

    private bool Insert<T1, T2>(Uri uri, ContentBinding<T1> name, ContentBinding<T2> binding)
    {
        // For name 'foo' with int 1 this runs: content insert --uri <uri> --bind 'name:s:foo'
        // --bind 'value:i:1'.
        return _adb.ShellCmdHRes(Invariant($"content insert --uri {uri} --bind {Quote($"{name.ColumnName}:{ContentBinding<T1>.TypeInitial}:{name.Value}")} --bind {Quote($"{binding.ColumnName}:{ContentBinding<T2>.TypeInitial}:{binding.Value}")}")) == 0;
    }

    /// <summary>
    /// Variant taking several bindings of one type; a null or empty list throws before any command
    /// is built.
    /// </summary>
    private bool Insert<T1, T2>(Uri uri, ContentBinding<T1> name, params ContentBinding<T2>[] bindings)
    {
        if (bindings is null || bindings.Length == 0)
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(bindings), typeof(T2));
        }
        var sb = new StringBuilder();
        sb.Append(Invariant($" --bind {Quote($"{name.ColumnName}:{ContentBinding<T1>.TypeInitial}:{name.Value}")}"));
        foreach (var t in bindings)
        {
            sb.Append(Invariant($" --bind {Quote($"{t.ColumnName}:{ContentBinding<T2>.TypeInitial}:{t.Value}")}"));
        }
        return _adb.ShellCmdHRes(Invariant($"content insert --uri {uri}{sb}")) == 0;
    }

    private static string Quote(string value)
    {
        // Wraps the text in single quotes and turns each ' into '\'' so the device shell reads it
        // literally; for example, it's becomes 'it'\''s', and null becomes ''.
        return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
    }
}
