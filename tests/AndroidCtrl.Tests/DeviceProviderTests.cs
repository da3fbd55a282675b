/*
 * Exercises the settings provider, content inserts, SQLite sessions and the contacts provider on
 * both devices. Settings calls go through Device.Settings. SQLite3 runs statements on the device
 * over the given client, and the contacts test fills the contacts database that way before
 * Provider.Contacts reads it back. Sessions are disposed with using so no database stays open
 * between tests.
 */
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Provider;
using AndroidCtrl.ADB.Device.Settings;
using AndroidCtrl.ADB.Device.SQLite;

namespace AndroidCtrl.Tests
{
    /// <summary>The settings provider and content insert, contacts, SQLite sessions.</summary>
    [Collection("device")]
    public sealed class DeviceProviderTests(DeviceFixture f)
    {
        [Fact]
        public void Settings_SetGetListAndDelete()
        {
            var settings = f.Client(BridgeMode.Binary, f.Modern).Device.Settings;
            // Two Sets of one key show that the second overwrites the first; List returns
            // key=value lines.
            Assert.True(settings.Set(SettingsNamespace.Global, "standin_value", "one"));
            Assert.True(settings.Set(SettingsNamespace.Global, "standin_value", "two"));
            Assert.Equal("two", settings.Get(SettingsNamespace.Global, "standin_value"));
            Assert.Equal("two", settings.Get(SettingsNamespace.Global, "standin_value", false));
            Assert.Contains("standin_value=two", settings.List(SettingsNamespace.Global));

            // After Delete and Refresh, Get with the default argument returns an empty string,
            // while Get with false returns the text null, so the two forms report a missing key
            // differently.
            Assert.True(settings.Delete(SettingsNamespace.Global, "standin_value"));
            settings.Refresh();
            Assert.Equal(string.Empty, settings.Get(SettingsNamespace.Global, "standin_value"));
            Assert.Equal("null", settings.Get(SettingsNamespace.Global, "standin_value", false));
            // screen_brightness is a system setting the device already has, read without a prior
            // Set.
            Assert.Equal("102", settings.Get(SettingsNamespace.System, "screen_brightness"));
        }

        [Fact]
        public void Content_InsertAndTheSettingsThatUseIt()
        {
            var settings = f.Client(BridgeMode.Socket, f.Legacy).Device.Settings;
            // Insert takes typed values: a bool is stored as true and a double as 0.5, as Get with
            // false shows.
            Assert.True(settings.Insert(SettingsNamespace.Secure, "standin_flag", true));
            Assert.True(settings.Insert(SettingsNamespace.Secure, "standin_ratio", 0.5));
            Assert.Equal(["true", "0.5"], [settings.Get(SettingsNamespace.Secure, "standin_flag", false), settings.Get(SettingsNamespace.Secure, "standin_ratio", false)]);

            // The helpers write fixed values: visible battery percentage is 1 in the system
            // namespace, battery-saving location mode 2 and high accuracy 3 in the secure
            // namespace.
            Assert.True(settings.SetStatusBarBatteryPercentageVisibility(true));
            Assert.Equal("1", settings.Get(SettingsNamespace.System, "status_bar_show_battery_percent", false));
            Assert.True(settings.SetLocationModeBatterySaving());
            Assert.Equal("2", settings.Get(SettingsNamespace.Secure, "location_mode", false));
            Assert.True(settings.SetLocationModeHighAccuracy());
            Assert.Equal("3", settings.Get(SettingsNamespace.Secure, "location_mode", false));
        }

        [Fact]
        public void SQLite_SessionCreatesInsertsAndQueries()
        {
            var client = f.Client(BridgeMode.Binary, f.Legacy);
            // The database file is removed first so CREATE TABLE works on a new file and not on a
            // table left from an earlier run.
            Assert.Equal(0, client.ShellCmdHRes("rm -f /data/local/tmp/session.db"));
            using var db = new SQLite3(client);
            // Exists must be true and Version must match 3.x.y before the file is opened.
            Assert.True(db.Exists);
            Assert.Matches(@"^3\.[0-9]+\.[0-9]+$", db.Version);
            Assert.True(db.Open("/data/local/tmp/session.db"));
            db.Execute("CREATE TABLE fruit (name TEXT, count INTEGER);");
            db.Execute("INSERT INTO fruit VALUES ('apple', 3), ('pear', 5);");
            // Header is switched on before the query; each row then comes back as a map from
            // column name to its text value, numbers included.
            db.Options.Header = true;
            var rows = db.CreateKeyArrayFromQuery("SELECT", "name, count", "FROM", "fruit", "ORDER BY", "name")!;
            Assert.Equal(["apple", "pear"], rows.Select(r => r["name"]));
            Assert.Equal(["3", "5"], rows.Select(r => r["count"]));
            // Close ends the session and IsOpen turns false, while the database file stays on the
            // device.
            db.Close();
            Assert.False(db.IsOpen);
            Assert.True(File.Exists(f.Legacy.Local("/data/local/tmp/session.db")));
        }

        [Fact]
        public void Contacts_LoadsTheContactsDatabase()
        {
            var client = f.Client(BridgeMode.Socket, f.Modern);
            // The contacts database belongs to the provider app, so the session uses su, and the
            // using block closes it before the provider reads the data.
            using (var db = new SQLite3(client) { UseSu = true })
            {
                Assert.True(db.Open("/data/data/com.android.providers.contacts/databases/contacts2.db"));
                // The inserts build one contact: a raw contact, its contacts row and data rows for
                // name, phone and organization, each taking its mimetype_id from mimetypes by a
                // subselect; doubled single quotes escape the apostrophe in SQL.
                db.Execute("INSERT INTO raw_contacts (_id, account_id, contact_id, display_name) VALUES (1, 1, 1, 'Ada O''Brien');");
                db.Execute("INSERT INTO contacts (_id, name_raw_contact_id, has_phone_number) VALUES (1, 1, 1);");
                db.Execute("INSERT INTO data (raw_contact_id, mimetype_id, data1, data2, data3) SELECT 1, _id, 'Ada O''Brien', 'Ada', 'O''Brien' FROM mimetypes WHERE mimetype = 'vnd.android.cursor.item/name';");
                db.Execute("INSERT INTO data (raw_contact_id, mimetype_id, data1, data2) SELECT 1, _id, '+44 20 7946 0000', '2' FROM mimetypes WHERE mimetype = 'vnd.android.cursor.item/phone_v2';");
                db.Execute("INSERT INTO data (raw_contact_id, mimetype_id, data1, data2) SELECT 1, _id, 'Analytical Engines', '1' FROM mimetypes WHERE mimetype = 'vnd.android.cursor.item/organization';");
            }
            var contacts = client.Device.Provider.Contacts;
            // Sessions counts the child processes of every thread of the modern device's process
            // through /proc, so the wait lets the shells that LoadData started end before the
            // asserts.
            int Sessions() => Directory.GetDirectories($"/proc/{f.Modern.Process.Id}/task").Sum(t => File.ReadAllText(t + "/children").Split(' ', StringSplitOptions.RemoveEmptyEntries).Length);
            int sessions = Sessions();
            Assert.True(contacts.LoadData());
            DeviceFixture.WaitUntil(() => Sessions() <= sessions, 5000);
            Assert.Equal([1L], contacts.GetContactIDs());
            // The name comes back with its apostrophe unescaped, and organization type 1 maps to
            // Work.
            Assert.Equal(("Ada O'Brien", "Ada", "O'Brien"), (contacts.GetName(1).DisplayName, contacts.GetName(1).GivenName, contacts.GetName(1).FamilyName));
            Assert.Equal("+44 20 7946 0000", Assert.Single(contacts.GetPhoneNumbers(1)).Phone);
            Assert.Equal(("Analytical Engines", ContactOrganizationType.Work), (contacts.GetOrganization(1).Organization, contacts.GetOrganization(1).Type));
            // The display-name lookup is given the name in lower case and must still find raw
            // contact 1.
            Assert.Equal([1L], contacts.GetRawContactIDsByDisplayName("ada o'brien"));
            Assert.Equal([1L], contacts.GetRawContactIDsByPhoneNumber("+44 20 7946 0000"));
        }

        [Fact]
        public void Settings_UnknownSettingAndBadInsertAreRefused()
        {
            var settings = f.Client(BridgeMode.Binary, f.Legacy).Device.Settings;
            // A missing system setting read with false gives the text null, and an empty key makes
            // Set throw ArgumentException.
            Assert.Equal("null", settings.Get(SettingsNamespace.System, "standin_missing", false));
            Assert.ThrowsAny<ArgumentException>(() => settings.Set(SettingsNamespace.System, "", "x"));
        }
    }
}
