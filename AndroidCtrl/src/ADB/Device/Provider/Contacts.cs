using AndroidCtrl.ADB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using static AndroidCtrl.ADB.Device.SQLite.QueryTools;

namespace AndroidCtrl.ADB.Device.Provider
{
	public sealed class Contacts
	{
		private List<Dictionary<string,string>> _data, _groups, _contacts, _mimetypes, _rawContacts;
		private readonly IADBClient _adb;

		/// <summary>
		/// Path to the contact database on the device.
		/// </summary>
		public string DatabaseContacts { get; set; } = "/data/data/com.android.providers.contacts/databases/contacts2.db";

		/// <summary>
		/// Path to the profile database on the device.
		/// </summary>
		public string DatabaseProfiles { get; set; } = "/data/data/com.android.providers.contacts/databases/profile.db";

		/// <summary>
		/// Path to the sqlite binary on the device.
		/// </summary>
		public string SQLitePath { get; set; } = "sqlite3";

		/// <summary>
		/// Create a new Contacts instance.
		/// </summary>
		/// <remarks>Instance by <see cref="ADBClientExtensions.OpenContacts(IADBClient)"/> and <see cref="ADBClientExtensions.OpenContacts(IADBClient, bool)"/></remarks>
		/// <param name="adb">IADBClient instance to use.</param>
		internal Contacts(IADBClient adb) => _adb = adb;

		/// <summary>
		/// Returns true if the data is loaded and the class is ready to use.
		/// </summary>
		/// <remarks>Use <see cref="LoadData"/> to load the contacts.</remarks>
		public bool IsInitialized { get; private set; } = false;

		/// <summary>
		/// Returns all postal addresses for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the addresses are needed for.</param>
		public IEnumerable<ContactsPostalAddress> GetAddresses(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.PostalAddressV2).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string,string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsPostalAddress(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns all raw fields for <paramref name="contactID"/> with <paramref name="mimetype"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact to look for data.</param>
		/// <param name="mimetype">Mimetype to identify the requested data with.</param>
		/// <remarks>Use <see cref="GetMimeType(string)"/>, <see cref="GetMimeType(long)"/> or <see cref="GetMimeType(AndroidCursor)"/> to get needed mimetype.</remarks>
		public IEnumerable<IContactsDataField> GetDataByMimetype(long contactID, string mimetype) => GetDataByMimetype(contactID, GetMimeType(mimetype));

		/// <summary>
		/// Returns all raw fields for <paramref name="contactID"/> with <paramref name="mimetype"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact to look for data.</param>
		/// <param name="mimetype">Mimetype to identify the requested data with.</param>
		/// <remarks>Use <see cref="GetMimeType(string)"/>, <see cref="GetMimeType(long)"/> or <see cref="GetMimeType(AndroidCursor)"/> to get needed mimetype.</remarks>
		public IEnumerable<IContactsDataField> GetDataByMimetype(long contactID, long mimetype)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0 && mimetype > 0)
			{
				string _m = mimetype.ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string, string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _m))
							yield return new ContactsDataField(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns all email addresses for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the email addresses are needed for.</param>
		public IEnumerable<ContactsEmail> GetEmails(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.EmailV2).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string,string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsEmail(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns all events for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the events are needed for.</param>
		public IEnumerable<ContactsEvent> GetEvents(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.ContactEvent).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string,string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsEvent(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns all groups for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the groups are needed for.</param>
		public IEnumerable<ContactsGroup> GetGroupMemberships(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.Group).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string,string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsGroup(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns the contact ID for <paramref name="rawContactID"/>.
		/// </summary>
		/// <param name="rawContactID">ID of the contact to look for data.</param>
		public long GetContactIDByRawContactID(long rawContactID)
		{
			if (IsInitialized && (_rawContacts?.Count ?? 0) > 0 && rawContactID > 0)
			{
				string raw = rawContactID.ToString(NumberFormatInfo.InvariantInfo);
				foreach (var item in _rawContacts)
				{
					if (item["_id"] == raw && long.TryParse(item["contact_id"], out long contactID))
						return contactID;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns all Identities for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the Identities are needed for.</param>
		public IEnumerable<ContactsIdentity> GetIdentities(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.Identity).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string,string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsIdentity(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns all instant messaging accounts for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the IMs are needed for.</param>
		public IEnumerable<ContactsIM> GetIMs(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.IM).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string,string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsIM(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns the name of user represent by <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the name is needed for.</param>
		public ContactsName GetName(long contactID)
		{
			if (IsInitialized && (_contacts?.Count ?? 0) > 0 && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.Name).ToString(NumberFormatInfo.InvariantInfo);
				foreach (var item in _contacts)
				{
					if (item["_id"] == contactID.ToString(NumberFormatInfo.InvariantInfo))
					{
						foreach (var data in _data)
						{
							if (data["raw_contact_id"] == item["name_raw_contact_id"] && data["mimetype_id"] == _mimetypeStr)
								return new ContactsName(data);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the nickname of user represent by <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the nickname is needed for.</param>
		public ContactsNickname GetNickname(long contactID)
		{
			if (IsInitialized && (_contacts?.Count ?? 0) > 0 && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.Nickname).ToString(NumberFormatInfo.InvariantInfo);
				foreach (var item in _contacts)
				{
					if (item["_id"] == contactID.ToString(NumberFormatInfo.InvariantInfo))
					{
						foreach (var data in _data)
						{
							if (data["raw_contact_id"] == item["name_raw_contact_id"] && data["mimetype_id"] == _mimetypeStr)
								return new ContactsNickname(data);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the selected note by <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the note is needed for.</param>
		public ContactsNote GetNote(long contactID)
		{
			if (IsInitialized && (_contacts?.Count ?? 0) > 0 && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.Note).ToString(NumberFormatInfo.InvariantInfo);
				foreach (var item in _contacts)
				{
					if (item["_id"] == contactID.ToString(NumberFormatInfo.InvariantInfo))
					{
						foreach (var data in _data)
						{
							if (data["raw_contact_id"] == item["name_raw_contact_id"] && data["mimetype_id"] == _mimetypeStr)
								return new ContactsNote(data);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns all notes for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the notes are needed for.</param>
		public IEnumerable<ContactsNote> GetNotes(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.Note).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string,string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsNote(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns the organization by <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the organization is needed for.</param>
		public ContactsOrganization GetOrganization(long contactID)
		{
			if (IsInitialized && (_contacts?.Count ?? 0) > 0 && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.Organization).ToString(NumberFormatInfo.InvariantInfo);
				foreach (var item in _contacts)
				{
					if (item["_id"] == contactID.ToString(NumberFormatInfo.InvariantInfo))
					{
						foreach (var data in _data)
						{
							if (data["raw_contact_id"] == item["name_raw_contact_id"] && data["mimetype_id"] == _mimetypeStr)
								return new ContactsOrganization(data);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns all phone numbers for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the numbers are needed for.</param>
		public IEnumerable<ContactsPhone> GetPhoneNumbers(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.PhoneV2).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string,string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsPhone(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns the photo by <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the photo is needed for.</param>
		public ContactsPhoto GetPhoto(long contactID)
		{
			if (IsInitialized && (_contacts?.Count ?? 0) > 0 && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string contactIDStr = contactID.ToString(NumberFormatInfo.InvariantInfo);
				foreach (var con in _contacts)
				{
					if (con["_id"] == contactIDStr)
					{
						foreach (var data in _data)
						{
							if (data["_id"] == con["photo_id"])
								return new ContactsPhoto(data);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns all photos for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the photos are needed for.</param>
		public IEnumerable<ContactsPhoto> GetPhotos(long contactID)
		{
			if (!IsInitialized || contactID <= 0)
				return Enumerable.Empty<ContactsPhoto>();

			return GetPhotosByRawContactIDs(GetRawContactIDsByContactID(contactID));
		}

		/// <summary>
		/// Returns a photo by the raw contact ids.
		/// </summary>
		/// <param name="rawContactIDs">IDs of the raw contacts the photo is needed for.</param>
		public IEnumerable<ContactsPhoto> GetPhotosByRawContactIDs(IEnumerable<long> rawContactIDs)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && rawContactIDs != null)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.Photo).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in rawContactIDs)
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string, string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsPhoto(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns all Relations for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the Relations are needed for.</param>
		public IEnumerable<ContactsRelation> GetRelations(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.Relation).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string,string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsRelation(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns all SIP addresses for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the SIP addresses are needed for.</param>
		public IEnumerable<ContactsSipAddress> GetSipAddresses(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.SipAddress).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string,string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsSipAddress(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns all website addresses for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact the website addresses are needed for.</param>
		public IEnumerable<ContactsWebsite> GetWebsites(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string _mimetypeStr = GetMimeType(AndroidCursor.Website).ToString(NumberFormatInfo.InvariantInfo);
				foreach (long rcID in GetRawContactIDsByContactID(contactID))
				{
					string rcidStr = rcID.ToString(NumberFormatInfo.InvariantInfo);
					foreach (Dictionary<string,string> item in _data)
					{
						if ((item["raw_contact_id"] == rcidStr) && (item["mimetype_id"] == _mimetypeStr))
							yield return new ContactsWebsite(item);
					}
				}
			}
		}

		/// <summary>
		/// Returns all contacts.
		/// </summary>
		public IEnumerable<Dictionary<string,string>> GetContacts()
		{
			if (!IsInitialized)
				return Enumerable.Empty<Dictionary<string,string>>();

			return _contacts;
		}

		/// <summary>
		/// Returns all contact IDs.
		/// </summary>
		public IEnumerable<long> GetContactIDs()
		{
			if (IsInitialized && (_contacts?.Count ?? 0) > 0)
			{
				foreach (Dictionary<string,string> item in _contacts)
				{
					if (long.TryParse(item["_id"], out long _id))
						yield return _id;
				}
			}
		}

		/// <summary>
		/// Returns the ID for <paramref name="groupName"/>.
		/// </summary>
		/// <param name="groupName">Group name of the group.</param>
		public long GetGroup(string groupName)
		{
			if (IsInitialized && (_groups?.Count ?? 0) > 0 && !string.IsNullOrEmpty(groupName))
			{
				groupName = groupName.ToUpperInvariant();
				foreach (var item in _groups)
				{
					if (item["title"].ToUpperInvariant() == groupName || item["title_res"].ToUpperInvariant() == groupName || item["system_id"].ToUpperInvariant() == groupName)
					{
						if (long.TryParse(item["_id"], out long _id))
							return _id;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the group name of <paramref name="groupID"/>.
		/// </summary>
		/// <param name="groupID">ID of the group.</param>
		public string GetGroup(long groupID)
		{
			if (IsInitialized && (_groups?.Count ?? 0) > 0 && groupID > 0)
			{
				string groupIDStr = groupID.ToString(NumberFormatInfo.InvariantInfo);
				foreach (var item in _groups)
				{
					if (item["_id"] == groupIDStr)
						return item["title"];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns all groups.
		/// </summary>
		public IEnumerable<Dictionary<string, string>> GetGroups()
		{
			if (!IsInitialized)
				return Enumerable.Empty<Dictionary<string, string>>();

			return _groups;
		}

		/// <summary>
		/// Returns the ID of <paramref name="mimetype"/>.
		/// </summary>
		/// <param name="mimetype">Mimetype name to get ID for.</param>
		public long GetMimeType(string mimetype)
		{
			if ((_mimetypes?.Count ?? 0) > 0 && !string.IsNullOrEmpty(mimetype))
			{
				foreach (var item in _mimetypes)
				{
					if (item["mimetype"] == mimetype && long.TryParse(item["_id"], out long _mid))
						return _mid;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the mimetype of <paramref name="mimetypeID"/>.
		/// </summary>
		/// <param name="mimetypeID">Mimetype ID to get mimetype for.</param>
		public string GetMimeType(long mimetypeID)
		{
			if ((_mimetypes?.Count ?? 0) > 0 && mimetypeID > 0)
			{
				foreach (var item in _mimetypes)
				{
					if (item["_id"] == mimetypeID.ToString(NumberFormatInfo.InvariantInfo))
						return item["mimetype"];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the mimetype ID of <paramref name="cursor"/>.
		/// </summary>
		/// <param name="cursor">Android cursor to get ID for.</param>
		public long GetMimeType(AndroidCursor cursor)
		{
			if ((_mimetypes?.Count ?? 0) > 0 && cursor != AndroidCursor.None)
			{
				string _cursor = cursor switch
				{
					AndroidCursor.EmailV2 => "vnd.android.cursor.item/email_v2",
					AndroidCursor.ContactEvent => "vnd.android.cursor.item/contact_event",
					AndroidCursor.Group => "vnd.android.cursor.item/group_membership",
					AndroidCursor.Identity => "vnd.android.cursor.item/identity",
					AndroidCursor.IM => "vnd.android.cursor.item/im",
					AndroidCursor.Name => "vnd.android.cursor.item/name",
					AndroidCursor.Nickname => "vnd.android.cursor.item/nickname",
					AndroidCursor.Note => "vnd.android.cursor.item/note",
					AndroidCursor.Organization => "vnd.android.cursor.item/organization",
					AndroidCursor.PhoneV2 => "vnd.android.cursor.item/phone_v2",
					AndroidCursor.Photo => "vnd.android.cursor.item/photo",
					AndroidCursor.PostalAddressV2 => "vnd.android.cursor.item/postal-address_v2",
					AndroidCursor.Relation => "vnd.android.cursor.item/relation",
					AndroidCursor.SipAddress => "vnd.android.cursor.item/sip_address",
					AndroidCursor.Website => "vnd.android.cursor.item/website",
					_ => null,
				};
				foreach (var item in _mimetypes)
				{
					if (item["mimetype"] == _cursor && long.TryParse(item["_id"], out long _mid))
						return _mid;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns all mimetypes.
		/// </summary>
		public IEnumerable<Dictionary<string, string>> GetMimeTypes()
		{
			if (!IsInitialized)
				return Enumerable.Empty<Dictionary<string, string>>();

			return _mimetypes;
		}


		/// <summary>
		/// Returns all raw fields for <paramref name="rawContactID"/> with <paramref name="mimetype"/>.
		/// </summary>
		/// <param name="rawContactID">ID of the raw contact to look for data.</param>
		/// <param name="mimetype">Mimetype to identify the requested data with.</param>
		/// <remarks>Use <see cref="GetMimeType(string)"/>, <see cref="GetMimeType(long)"/> or <see cref="GetMimeType(AndroidCursor)"/> to get needed mimetype.</remarks>
		public IEnumerable<IContactsDataField> GetRawContactDataByMimetype(long rawContactID, string mimetype) => GetRawContactDataByMimetype(rawContactID, GetMimeType(mimetype));

		/// <summary>
		/// Returns all raw fields for <paramref name="rawContactID"/> with <paramref name="mimetype"/>.
		/// </summary>
		/// <param name="rawContactID">ID of the raw contact to look for data.</param>
		/// <param name="mimetype">Mimetype to identify the requested data with.</param>
		/// <remarks>Use <see cref="GetMimeType(string)"/>, <see cref="GetMimeType(long)"/> or <see cref="GetMimeType(AndroidCursor)"/> to get needed mimetype.</remarks>
		public IEnumerable<IContactsDataField> GetRawContactDataByMimetype(long rawContactID, long mimetype)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && rawContactID > 0 && mimetype > 0)
			{
				string mime = mimetype.ToString(NumberFormatInfo.InvariantInfo);
				foreach (var item in _data)
				{
					if ((item["raw_contact_id"] == rawContactID.ToString(NumberFormatInfo.InvariantInfo)) && (item["mimetype_id"] == mime))
						yield return new ContactsDataField(item);
				}
			}
		}

		/// <summary>
		/// Returns all raw contact IDs for <paramref name="contactID"/>.
		/// </summary>
		/// <param name="contactID">ID of the contact to return raw IDs.</param>
		public IEnumerable<long> GetRawContactIDsByContactID(long contactID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactID > 0)
			{
				string contactstr = contactID.ToString(NumberFormatInfo.InvariantInfo);
				foreach (var raw in _rawContacts)
				{
					if ((raw["contact_id"] == contactstr) && long.TryParse(raw["_id"], out long rawID))
						yield return rawID;
				}
			}
		}

		/// <summary>
		/// Returns all raw contact IDs with <paramref name="contactName"/>.
		/// </summary>
		/// <param name="contactName">Name of the contacts.</param>
		public IEnumerable<long> GetRawContactIDsByDisplayName(string contactName)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && !string.IsNullOrEmpty(contactName))
			{
				contactName = contactName.ToUpperInvariant();
				string name = GetMimeType(AndroidCursor.Name).ToString(NumberFormatInfo.InvariantInfo);
				foreach (var item in _data)
				{
					if (item["mimetype_id"] == name
						&& (item["data1"].ToUpperInvariant() == contactName
						|| item["data2"].ToUpperInvariant() == contactName
						|| item["data3"].ToUpperInvariant() == contactName
						|| item["data5"].ToUpperInvariant() == contactName
						|| item["data7"].ToUpperInvariant() == contactName
						|| item["data8"].ToUpperInvariant() == contactName
						|| item["data9"].ToUpperInvariant() == contactName))
					{
						if (long.TryParse(item["raw_contact_id"], out long rawContactID))
							yield return rawContactID;
					}
				}
			}
		}

		/// <summary>
		/// Returns all raw contact IDs with <paramref name="contactEmailAdress"/>.
		/// </summary>
		/// <param name="contactEmailAdress">EMail adress of the contacts.</param>
		public IEnumerable<long> GetRawContactIDsByEmailAdress(string contactEmailAdress)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && !string.IsNullOrEmpty(contactEmailAdress))
			{
				string email = GetMimeType(AndroidCursor.EmailV2).ToString(NumberFormatInfo.InvariantInfo);
				contactEmailAdress = contactEmailAdress.ToUpperInvariant();
				foreach (var item in _data)
				{
					if (item["mimetype_id"] == email
						&& item["data1"].ToUpperInvariant() == contactEmailAdress
						&& long.TryParse(item["raw_contact_id"], out long rawContactID))
					{
						yield return rawContactID;
					}
				}
			}
		}

		/// <summary>
		/// Returns all raw contact IDs with <paramref name="contactGroupName"/>.
		/// </summary>
		/// <param name="contactGroupName">Name of the group of the contacts.</param>
		public IEnumerable<long> GetRawContactIDsByGroupMembership(string contactGroupName)
		{
			if (IsInitialized && !string.IsNullOrEmpty(contactGroupName))
				return GetRawContactIDsByGroupMembership(GetGroup(contactGroupName));

			return Enumerable.Empty<long>();
		}

		/// <summary>
		/// Returns all raw contact IDs with <paramref name="contactGroupID"/>.
		/// </summary>
		/// <param name="contactGroupID">ID of the group of the contacts.</param>
		public IEnumerable<long> GetRawContactIDsByGroupMembership(long contactGroupID)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && contactGroupID > 0)
			{
				string groupStr = contactGroupID.ToString(NumberFormatInfo.InvariantInfo);
				string gm = GetMimeType(AndroidCursor.Group).ToString(NumberFormatInfo.InvariantInfo);
				foreach (var item in _data)
				{
					if (item["mimetype_id"] == gm && item["data1"] == groupStr && long.TryParse(item["raw_contact_id"], out long rawContactID))
						yield return rawContactID;
				}
			}
		}

		/// <summary>
		/// Returns all raw contact IDs with <paramref name="contactIM"/>.
		/// </summary>
		/// <param name="contactIM">IM account of the contacts.</param>
		public IEnumerable<long> GetRawContactIDsByIM(string contactIM)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && !string.IsNullOrEmpty(contactIM))
			{
				contactIM = contactIM.ToUpperInvariant();
				string im = GetMimeType(AndroidCursor.IM).ToString(NumberFormatInfo.InvariantInfo);
				foreach (var item in _data)
				{
					if (item["mimetype_id"] == im
						&& item["data1"].ToUpperInvariant() == contactIM
						&& long.TryParse(item["raw_contact_id"], out long rawContactID))
					{
						yield return rawContactID;
					}
				}
			}
		}

		/// <summary>
		/// Returns all raw contact IDs with <paramref name="contactNickname"/>.
		/// </summary>
		/// <param name="contactNickname">Nickname of the contacts.</param>
		public IEnumerable<long> GetRawContactIDsByNickname(string contactNickname)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && !string.IsNullOrEmpty(contactNickname))
			{
				string nick = GetMimeType(AndroidCursor.Nickname).ToString(NumberFormatInfo.InvariantInfo);
				contactNickname = contactNickname.ToUpperInvariant();
				foreach (var item in _data)
				{
					if (item["mimetype_id"] == nick
						&& item["data1"].ToUpperInvariant() == contactNickname
						&& long.TryParse(item["raw_contact_id"], out long rawContactID))
					{
						yield return rawContactID;
					}
				}
			}
		}

		/// <summary>
		/// Returns all raw contact IDs with <paramref name="contactOrganization"/>.
		/// </summary>
		/// <param name="contactOrganization">Organization of the contacts.</param>
		public IEnumerable<long> GetRawContactIDsByOrganization(string contactOrganization)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && !string.IsNullOrEmpty(contactOrganization))
			{
				string org = GetMimeType(AndroidCursor.Organization).ToString(NumberFormatInfo.InvariantInfo);
				contactOrganization = contactOrganization.ToUpperInvariant();
				foreach (var item in _data)
				{
					if (item["mimetype_id"] == org
						&& item["data1"].ToUpperInvariant() == contactOrganization
						&& long.TryParse(item["raw_contact_id"], out long rawContactID))
					{
						yield return rawContactID;
					}
				}
			}
		}

		/// <summary>
		/// Returns all raw contact IDs with <paramref name="contactNumber"/>.
		/// </summary>
		/// <param name="contactNumber">Phone number of the contacts.</param>
		public IEnumerable<long> GetRawContactIDsByPhoneNumber(string contactNumber)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && !string.IsNullOrEmpty(contactNumber))
			{
				string phone = GetMimeType(AndroidCursor.PhoneV2).ToString(NumberFormatInfo.InvariantInfo);
				contactNumber = contactNumber.Replace(" ", "", StringComparison.Ordinal).ToUpperInvariant();
				foreach (var item in _data)
				{
					if (item["mimetype_id"] == phone
						&& item["data1"].Replace(" ", "", StringComparison.Ordinal).ToUpperInvariant() == contactNumber
						&& long.TryParse(item["raw_contact_id"], out long rawContactID))
					{
						yield return rawContactID;
					}
				}
			}
		}

		/// <summary>
		/// Returns all raw contact IDs with <paramref name="contactWebsite"/>.
		/// </summary>
		/// <param name="contactWebsite">Website of the contacts.</param>
		public IEnumerable<long> GetRawContactIDsByWebsite(string contactWebsite)
		{
			if (IsInitialized && (_data?.Count ?? 0) > 0 && !string.IsNullOrEmpty(contactWebsite))
			{
				string web = GetMimeType(AndroidCursor.Website).ToString(NumberFormatInfo.InvariantInfo);
				contactWebsite = contactWebsite.ToUpperInvariant();
				foreach (var item in _data)
				{
					if (item["mimetype_id"] == web
						&& item["data1"].ToUpperInvariant() == contactWebsite
						&& long.TryParse(item["raw_contact_id"], out long rawContactID))
					{
						yield return rawContactID;
					}
				}
			}
		}

		/// <summary>
		/// Returns all raw contact information stored in the devices.
		/// </summary>
		public IEnumerable<Dictionary<string, string>> GetRawContacts()
		{
			if (!IsInitialized)
				return Enumerable.Empty<Dictionary<string, string>>();

			return _rawContacts;
		}

		/// <summary>
		/// Retrieves data from database on device.
		/// </summary>
		public bool LoadData()
		{
			using var db = new SQLite.SQLite3(_adb) { UseSu = true, BinaryPath = SQLitePath };
			if (db.Exists)
			{
				if (db.Open(DatabaseContacts))
				{
					db.Options.Header = true;
					if ((_mimetypes = db.CreateKeyArrayFromQuery("SELECT", "*", 
						"FROM", "mimetypes", 
						"ORDER BY", "_id"))?.Count > 0)
					{
						foreach (var item in _mimetypes)
						{
							if ((item?.Count ?? 0) < 2 || !item.ContainsKey("_id")
								|| !item.ContainsKey("mimetype"))
							{
								return false; // No content or change in the sqlite3 binary!
							}
						}

						if ((_groups = db.CreateKeyArrayFromQuery("SELECT", "*", 
							"FROM", "groups",
							"ORDER BY", "_id")) == null) _groups = new List<Dictionary<string, string>>();
						if (_groups.Count > 0)
						{
							foreach (var item in _groups)
							{
								if (item == null || !item.ContainsKey("_id")
									|| !item.ContainsKey("account_id")
									|| !item.ContainsKey("title"))
								{
									return false; // No content or change in the sqlite3 binary!
								}
							}
						}

						if ((_contacts = db.CreateKeyArrayFromQuery("SELECT", "*", 
							"FROM", "contacts",
							"ORDER BY", "_id")) == null) _contacts = new List<Dictionary<string, string>>();
						if (_contacts.Count > 0)
						{
							foreach (var item in _contacts)
							{
								if (item == null || !item.ContainsKey("_id")
									|| !item.ContainsKey("name_raw_contact_id")
									|| !item.ContainsKey("photo_id"))
								{
									return false; // No content or change in the sqlite3 binary!
								}
							}
						}

						if ((_rawContacts = db.CreateKeyArrayFromQuery("SELECT", "*", 
							"FROM", "raw_contacts",
							"ORDER BY", "_id")) == null) _rawContacts = new List<Dictionary<string, string>>();
						if (_rawContacts.Count > 0)
						{
							foreach (var item in _rawContacts)
							{
								if (item == null || !item.ContainsKey("_id")
									|| !item.ContainsKey("account_id")
									|| !item.ContainsKey("contact_id"))
								{
									return false; // No content or change in the sqlite3 binary!
								}
							}
						}

						if ((_data = db.CreateKeyArrayFromQuery(true, "SELECT", string.Join(", ", new string[] 
							{ "_id", "package_id", "mimetype_id", "raw_contact_id",
							  "is_read_only", "is_primary", "is_super_primary", "data_version",
							  Quote("data1"), Quote("data2"), Quote("data3"), Quote("data4"),
							  Quote("data5"), Quote("data6"), Quote("data7"), Quote("data8"),
							  Quote("data9"), Quote("data10"), Quote("data11"), Quote("data12"),
							  Quote("data13"), Quote("data14"), Quote("data15"),
							  "data_sync1", "data_sync2", "data_sync3", "data_sync4"
							}), "FROM", "data", "ORDER BY", "raw_contact_id, mimetype_id")) == null) _data = new List<Dictionary<string, string>>();
						if (_data.Count > 0)
						{
							foreach (var item in _data)
							{
								if ((item?.Count ?? 0) < 27 || !item.ContainsKey("_id")
									|| !item.ContainsKey("mimetype_id")
									|| !item.ContainsKey("raw_contact_id")
									|| !item.ContainsKey("data1")
									|| !item.ContainsKey("data15")
									|| !item.ContainsKey("data_sync1")
									|| !item.ContainsKey("data_sync4"))
								{
									return false; // No content or change in the sqlite3 binary!
								}
							}
						}

						return IsInitialized = true;
					}
				}
			}
			return false;
		}
	}
}
