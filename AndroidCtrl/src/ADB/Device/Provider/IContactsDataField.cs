namespace AndroidCtrl.ADB.Device.Provider
{
    public interface IContactsDataField
    {
        #region Properties

        long ID
        {
            get;
        }

        int PackageID
        {
            get; set;
        }

        long MimetypeID
        {
            get; set;
        }

        long RawContactID
        {
            get; set;
        }

        /// <summary>
        /// The data for the contact method is read-only
        /// If you value is not 0, you cannot call insert(), update(), or delete(). 
        /// This column is read-only.
        /// </summary>
        int IsReadOnly
        {
            get; set;
        }

        /// <summary>
        /// The data for the contact method is the primary
        /// The primary data for a data kind is returned by the entry's getPrimaryEmailAddress(), 
        /// getPrimaryPhoneNumber(), or getPrimaryPostalAddress() methods. 
        /// A raw contact may have only one primary per data kind. 
        /// If one raw contact has more than one primary data for a kind, it is considered invalid.
        /// </summary>
        int IsPrimary
        {
            get; set;
        }

        /// <summary>
        /// The data for the contact method is the default for a kind of data. 
        /// For example, a contact may have multiple phone numbers, but you set the most 
        /// important number to be the super primary number. This super primary number would 
        /// be shown to someone who does a search for the contact.
        /// </summary>
        int IsSuperPrimary
        {
            get; set;
        }

        string DataVersion
        {
            get; set;
        }

        string Data1
        {
            get; set;
        }

        string Data2
        {
            get; set;
        }

        string Data3
        {
            get; set;
        }

        string Data4
        {
            get; set;
        }

        string Data5
        {
            get; set;
        }

        string Data6
        {
            get; set;
        }

        string Data7
        {
            get; set;
        }

        string Data8
        {
            get; set;
        }

        string Data9
        {
            get; set;
        }

        string Data10
        {
            get; set;
        }

        string Data11
        {
            get; set;
        }

        string Data12
        {
            get; set;
        }

        string Data13
        {
            get; set;
        }

        string Data14
        {
            get; set;
        }

        string Data15
        {
            get; set;
        }

        /// <summary>
        /// Used for temporary sync situations. 
        /// See the description for each MIME type for the way its generic 
        /// data fields are used for sync purposes.
        /// </summary>
        string DataSync1
        {
            get; set;
        }

        /// <summary>
        /// Used for temporary sync situations. 
        /// See the description for each MIME type for the way its generic 
        /// data fields are used for sync purposes.
        /// </summary>
        string DataSync2
        {
            get; set;
        }

        /// <summary>
        /// Used for temporary sync situations. 
        /// See the description for each MIME type for the way its generic 
        /// data fields are used for sync purposes.
        /// </summary>
        string DataSync3
        {
            get; set;
        }

        /// <summary>
        /// Used for temporary sync situations. 
        /// See the description for each MIME type for the way its generic 
        /// data fields are used for sync purposes.
        /// </summary>
        string DataSync4
        {
            get; set;
        }

        #endregion
    }
}
