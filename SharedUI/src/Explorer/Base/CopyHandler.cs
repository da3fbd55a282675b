/*
 * Holds one registered copy handler as a sender name, a data type and a CopyWindow action; two
 * handlers are equal only when all three match.
 */
using System;
using System.Windows;

namespace SharedUI.Explorer.Base;

public struct CopyHandler : IEquatable<CopyHandler>
{
    // CTOR
    public CopyHandler(string sender, Type dataType, CopyWindow action)
    {
        Sender   = sender;
        DataType = dataType;
        Action   = action;
    }

    // Action
    public CopyWindow Action { get; }
    // DataType
    public Type       DataType { get; }
    // Sender
    public string     Sender { get; }

    // Equals
    public bool   Equals(CopyHandler obj) => Action == obj.Action && DataType == obj.DataType && Sender == obj.Sender;

    // Equals
    public override bool Equals(object obj) => obj is CopyHandler obj1 && Equals(obj1);

    // GetHashCode
    public override int GetHashCode()
    {
        var hashcode = unchecked(8951 * 356);
        // A null member makes the nullable sum null, and GetValueOrDefault turns that into 0, so
        // the running hash restarts from 0 at that step.
        hashcode = (hashcode + Action?.GetHashCode()).GetValueOrDefault();
        hashcode = (hashcode * 356 + DataType?.GetHashCode()).GetValueOrDefault();
        hashcode = (hashcode * 356 + Sender?.GetHashCode(StringComparison.Ordinal)).GetValueOrDefault();
        return hashcode;
    }

    // ==
    public static bool operator ==(CopyHandler left, CopyHandler right) => left.Equals(right);

    // !=
    public static bool operator !=(CopyHandler left, CopyHandler right) => !(left == right);
}
