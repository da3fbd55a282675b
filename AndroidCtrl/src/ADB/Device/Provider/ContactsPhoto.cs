using System.Collections.Generic;
using System.Globalization;
using AndroidCtrl.Tools;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// Represents a common data column consisting of "Data15"
/// </summary>
public class ContactsPhoto : ContactsDataField
{
    private readonly byte[] _raw;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsPhoto"/> class.
    /// </summary>
    /// <param name="structure">An <see cref="IDictionary{TKey, TValue}"/> containing the <see cref="ContactsPhoto"/> record.</param>
    public ContactsPhoto(IDictionary<string, string> structure) : base(structure)
    {
        if (Data15?.Length % 2 == 0) // avoid cast Exception
        {
            _raw = Hex.ToBytes(Data15);
        }
    }

    /// <summary>
    /// Gets or sets the photo file identifier.
    /// </summary>
    /// <remarks>
    /// References <see cref="Photo.ID"/>.
    /// </remarks>
    public long PhotoFileID { set => Data14 = string.Format(CultureInfo.InvariantCulture, "{0}", value); get => long.TryParse(Data14, out long parsedLong) ? parsedLong : -1; }

    /// <summary>
    /// The thumbnail photo as byte sequence
    /// </summary>
    public IEnumerable<byte> RawPhoto => _raw;
}
