/*
 * Carries one column/value pair for a 'content insert --bind' argument, with a type letter derived
 * from T.
 */
namespace AndroidCtrl.ADB.Device.Settings;

internal readonly struct ContentBinding<T>
{
    public static readonly string TypeInitial;

    /// <summary>
    /// Computed once per T: bool 'b', string 's', int 'i', long 'l', float 'f', double 'd'; other
    /// types whose default is null get 'n'.
    /// </summary>
    static ContentBinding()
    {
        var ty = typeof(T);
        TypeInitial = ty == typeof(bool)
            ? "b"
            : ty == typeof(string)
            ? "s"
            : ty == typeof(int)
            ? "i"
            : ty == typeof(long)
            ? "l"
            : ty == typeof(float)
            ? "f"
            : ty == typeof(double)
            ? "d"
            : default(T) is null ? "n" : "T".ToLowerInvariant()[0].ToString();
    }

    internal ContentBinding(string columnName, string value)
    {
        ColumnName = columnName;
        Value = value;
    }

    public string ColumnName { get; init; }

    public string Value { get; init; }
}
