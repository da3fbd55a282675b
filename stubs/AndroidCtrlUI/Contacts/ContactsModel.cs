/*
 * Stands in for the outside AndroidCtrlUI library. Shows a device's contacts: AndroidCtrl's Contacts
 * provider reads the contacts database (sqlite3 as root) on a worker thread; each contact is listed
 * with name, phone numbers, e-mail addresses and organisation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrlUI.Internal;
using SharedUI.Base;
using SharedUI.SoldeVik;
using Res = AndroidCtrlUI.Properties.Resources;
using Provider = AndroidCtrl.ADB.Device.Provider;

namespace AndroidCtrlUI.Contacts
{
    public sealed class ContactsModel : INotify, IDisposable
    {
        private bool _isBusy;
        private string _status;
        private ICommand _iRefresh;

        private readonly IADBClient _client;

        public ContactsModel(IDeviceInfo device)
        {
            Device = device;
            _client = Clients.Get(device);
            IRefresh.Execute(null);
        }

        public IDeviceInfo Device { get; }

        public ObservableCollection<ContactItem> Contacts { get; } = new();

        public bool IsBusy
        {
            get => _isBusy;
            private set { if (_isBusy != value) { _isBusy = value; OnPropertyChanged(); } }
        }

        public string Status
        {
            get => _status;
            private set { if (_status != value) { _status = value; OnPropertyChanged(); } }
        }

        /// <summary>Reads the contacts from the device.</summary>
        public ICommand IRefresh => _iRefresh ??= new UICommandSemiAsync(async p =>
        {
            IsBusy = true;
            List<ContactItem> list = await Task.Run(() =>
            {
                Provider.Contacts contacts = _client.Device.Provider.Contacts;
                if (!contacts.LoadData())
                    return null;

                return contacts.GetContactIDs().Select(id => new ContactItem(
                    id,
                    contacts.GetName(id)?.DisplayName,
                    contacts.GetPhoneNumbers(id).Select(x => x.Phone).ToList(),
                    contacts.GetEmails(id).Select(x => x.Email).ToList(),
                    contacts.GetOrganization(id)?.Organization)).ToList();
            }).ConfigureAwait(true);

            Contacts.Clear();
            if (list == null)
            {
                Status = Res.GetString("contacts_load_fail");
            }
            else
            {
                foreach (ContactItem item in list)
                    Contacts.Add(item);
                Status = Res.GetString("contacts_count", list.Count);
            }
            IsBusy = false;
        }, p => !IsBusy);

        public void Dispose() => Contacts.Clear();
    }

    /// <summary>One contact.</summary>
    public sealed class ContactItem
    {
        internal ContactItem(long id, string name, IList<string> phones, IList<string> emails, string organization)
        {
            ID = id;
            Name = name;
            Phones = phones;
            Emails = emails;
            Organization = organization;
        }

        public long ID { get; }

        public string Name { get; }

        public IList<string> Phones { get; }

        public IList<string> Emails { get; }

        public string Organization { get; }

        /// <summary>Gets the phone numbers as one line.</summary>
        public string PhonesText => string.Join(", ", Phones);

        /// <summary>Gets the e-mail addresses as one line.</summary>
        public string EmailsText => string.Join(", ", Emails);
    }
}
