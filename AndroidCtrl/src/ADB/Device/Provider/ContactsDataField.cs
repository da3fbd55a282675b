using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AndroidCtrl.ADB.Device.Provider;
/// <summary>
/// A generic class describing a contacts datafield.
/// </summary>
public class ContactsDataField : IContactsDataField
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContactsDataField"/> class.
    /// </summary>
    /// <param name="row">An <see cref="IDictionary{TKey, TValue}"/> containing the contacts datafield values.</param>
    public ContactsDataField(IDictionary<string, string> row)
    {
        long parsedLong;
        if ((row?.Count ?? 0) >= 27 && row.ContainsKey("_id") && long.TryParse(row["_id"], out parsedLong))
        {
            const string NULL = "NULL";
            int parsedInt;

            ID = parsedLong;
            PackageID = row.ContainsKey("package_id") && int.TryParse(row["package_id"], out parsedInt) ? parsedInt : -1;
            MimetypeID = row.ContainsKey("mimetype_id") && long.TryParse(row["mimetype_id"], out parsedLong) ? parsedLong : -1;
            RawContactID = row.ContainsKey("raw_contact_id") && long.TryParse(row["raw_contact_id"], out parsedLong) ? parsedLong : -1;
            IsReadOnly = row.ContainsKey("is_read_only") && int.TryParse(row["is_read_only"], out parsedInt) ? parsedInt : -1;
            IsPrimary = row.ContainsKey("is_primary") && int.TryParse(row["is_primary"], out parsedInt) ? parsedInt : -1;
            IsSuperPrimary = row.ContainsKey("is_super_primary") && int.TryParse(row["is_super_primary"], out parsedInt) ? parsedInt : -1;
            if (row.ContainsKey("data_version"))
            {
                DataVersion = row["data_version"] ?? string.Empty;
            }
            if (row.ContainsKey("data1"))
            {
                Data1 = row["data1"] != NULL ? row["data1"] : string.Empty;
            }
            if (row.ContainsKey("data2"))
            {
                Data2 = row["data2"] != NULL ? row["data2"] : string.Empty;
            }
            if (row.ContainsKey("data3"))
            {
                Data3 = row["data3"] != NULL ? row["data3"] : string.Empty;
            }
            if (row.ContainsKey("data4"))
            {
                Data4 = row["data4"] != NULL ? row["data4"] : string.Empty;
            }
            if (row.ContainsKey("data5"))
            {
                Data5 = row["data5"] != NULL ? row["data5"] : string.Empty;
            }
            if (row.ContainsKey("data6"))
            {
                Data6 = row["data6"] != NULL ? row["data6"] : string.Empty;
            }
            if (row.ContainsKey("data7"))
            {
                Data7 = row["data7"] != NULL ? row["data7"] : string.Empty;
            }
            if (row.ContainsKey("data8"))
            {
                Data8 = row["data8"] != NULL ? row["data8"] : string.Empty;
            }
            if (row.ContainsKey("data9"))
            {
                Data9 = row["data9"] != NULL ? row["data9"] : string.Empty;
            }
            if (row.ContainsKey("data10"))
            {
                Data10 = row["data10"] != NULL ? row["data10"] : string.Empty;
            }
            if (row.ContainsKey("data11"))
            {
                Data11 = row["data11"] != NULL ? row["data11"] : string.Empty;
            }
            if (row.ContainsKey("data12"))
            {
                Data12 = row["data12"] != NULL ? row["data12"] : string.Empty;
            }
            if (row.ContainsKey("data13"))
            {
                Data13 = row["data13"] != NULL ? row["data13"] : string.Empty;
            }
            if (row.ContainsKey("data14"))
            {
                Data14 = row["data14"] != NULL ? row["data14"] : string.Empty;
            }
            if (row.ContainsKey("data15"))
            {
                if (row["data15"] == NULL)
                {
                    Data15 = string.Empty;
                }
                else
                {
                    if (Regex.IsMatch(row["data15"], "^X'(?<VALUE>[a-f0-9]{1,})'$", RegexOptions.IgnoreCase))
                    {
                        string value = Regex.Replace(row["data15"], "^X'(?<VALUE>[a-f0-9]{1,})'$", "${VALUE}", RegexOptions.IgnoreCase).Trim();
                        Data15 = string.IsNullOrEmpty(value) ? row["data15"] : value;
                    }
                    else
                    {
                        Data15 = row["data15"] ?? string.Empty;
                    }
                }
            }
            if (row.ContainsKey("data_sync1"))
            {
                DataSync1 = row["data_sync1"] ?? string.Empty;
            }
            if (row.ContainsKey("data_sync2"))
            {
                DataSync2 = row["data_sync2"] ?? string.Empty;
            }
            if (row.ContainsKey("data_sync3"))
            {
                DataSync3 = row["data_sync3"] ?? string.Empty;
            }
            if (row.ContainsKey("data_sync4"))
            {
                DataSync4 = row["data_sync4"] ?? string.Empty;
            }
        }
        else
        {
            ID = -1;
        }
    }

    /// <summary>
    /// The unique ID for a row
    /// </summary>
    public long ID { get; }

    /// <summary>
    /// The Package ID that owns this data
    /// </summary>
    public int PackageID { get; set; }

    /// <summary>
    /// The mimetype of the item that this row stores
    /// </summary>
    public long MimetypeID { get; set; }

    /// <summary>
    /// A reference to the <see cref="Contacts.ID"/> that this data belongs to
    /// </summary>
    public long RawContactID { get; set; }

    /// <summary>
    /// Whether this row is read-only
    /// </summary>
    public int IsReadOnly { get; set; }

    /// <summary>
    /// Whether this is the primary entry of its kind, for the <see cref="Contacts.ID"/>
    /// </summary>
    public int IsPrimary { get; set; }

    /// <summary>
    /// Whether this is the primary entry of its kind for the aggregate contact it belongs to. Any data record that is "super primary" must also be "primary".
    /// </summary>
    public int IsSuperPrimary { get; set; }

    /// <summary>
    /// To detect version changes locally
    /// </summary>
    public string DataVersion { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data1 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data2 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data3 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data4 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data5 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data6 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data7 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data8 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data9 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data10 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data11 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data12 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data13 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data14 { get; set; }

    /// <summary>
    /// Generic data column, the meaning depends on the mimetype
    /// </summary>
    public string Data15 { get; set; }

    /// <summary>
    /// Generic data column, the meaning is specific to the data type (MIMETYPE column)
    /// </summary>
    public string DataSync1 { get; set; }

    /// <summary>
    /// Generic data column, the meaning is specific to the data type (MIMETYPE column)
    /// </summary>
    public string DataSync2 { get; set; }

    /// <summary>
    /// Generic data column, the meaning is specific to the data type (MIMETYPE column)
    /// </summary>
    public string DataSync3 { get; set; }

    /// <summary>
    /// Generic data column, the meaning is specific to the data type (MIMETYPE column)
    /// </summary>
    public string DataSync4 { get; set; }
}
