/*
 * Stand-in for the outside FtpCtrl library: the stored server list. Groups and servers live in
 * "<library>.json" in the per-user folder "<application>" under the application data folder (the
 * program keeps its own settings next to it). Passwords are stored in the list as plain text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.Json;
using FtpCtrl.Tools;

namespace FtpCtrl.Config
{
    /// <summary>
    /// The stored groups and servers (singleton, made by <see cref="Create"/>).
    /// </summary>
    public sealed class ConfigManager
    {
        private readonly object _sync = new object();
        private readonly string _folder;
        private readonly string _path;
        private readonly Store _store;

        private ConfigManager(string application, string library)
        {
            _folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), application);
            _path = Path.Combine(_folder, library + ".json");
            try
            {
                _store = File.Exists(_path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(_path)) : null;
            }
            catch (JsonException)
            {
            }
            IsFreshConfig = _store == null;
            _store ??= new Store();
        }

        /// <summary>
        /// The store made by <see cref="Create"/>.
        /// </summary>
        public static ConfigManager Instance { get; private set; }

        /// <summary>
        /// True until a store is saved for the first time.
        /// </summary>
        public bool IsFreshConfig { get; private set; }

        /// <summary>
        /// Loads the store of an application and library.
        /// </summary>
        public static void Create(SecureString application, SecureString library)
        {
            Instance = new ConfigManager(ToolBox.SecureStringConverter(application), ToolBox.SecureStringConverter(library));
        }

        /// <summary>
        /// Adds a group under a group (0 = root).
        /// </summary>
        /// <returns>The new group, or null when the parent does not exist or the name is empty.</returns>
        public GroupConfig CreateGroup(int parentId, string name)
        {
            lock (_sync)
            {
                if (string.IsNullOrEmpty(name) || !IsGroup(parentId))
                {
                    return null;
                }
                var g = new GroupRecord { ID = _store.NextID++, ParentID = parentId, Name = name };
                _store.Groups.Add(g);
                return new GroupConfig(g.ID, g.ParentID, g.Name, g.Expanded);
            }
        }

        /// <summary>
        /// Adds a server under a group (0 = root).
        /// </summary>
        /// <returns>The new server, or null when the group does not exist or the name is empty.</returns>
        public ServerConfig CreateServer(int groupId, string name)
        {
            lock (_sync)
            {
                if (string.IsNullOrEmpty(name) || !IsGroup(groupId))
                {
                    return null;
                }
                var s = new ServerRecord { ID = _store.NextID++, ParentID = groupId, Name = name };
                _store.Servers.Add(s);
                return ToConfig(s);
            }
        }

        /// <summary>
        /// Copies of all groups.
        /// </summary>
        public IList<GroupConfig> GetGroups()
        {
            lock (_sync)
            {
                return _store.Groups.Select(g => new GroupConfig(g.ID, g.ParentID, g.Name, g.Expanded)).ToList();
            }
        }

        /// <summary>
        /// Copies of all servers; dispose them after use.
        /// </summary>
        public IList<ServerConfig> GetServers()
        {
            lock (_sync)
            {
                return _store.Servers.Select(ToConfig).ToList();
            }
        }

        /// <summary>
        /// Writes an edited group back.
        /// </summary>
        public void Update(GroupConfig group)
        {
            lock (_sync)
            {
                if (_store.Groups.Find(g => g.ID == group.ID) is GroupRecord g)
                {
                    g.Name = group.Name;
                    g.Expanded = group.Expanded;
                }
            }
        }

        /// <summary>
        /// Writes an edited server back.
        /// </summary>
        public void Update(ServerConfig server)
        {
            lock (_sync)
            {
                if (_store.Servers.Find(s => s.ID == server.ID) is ServerRecord s)
                {
                    s.Name = server.Name;
                    s.Host = server.Host;
                    s.Username = server.Username;
                    s.Password = ToolBox.SecureStringConverter(server.Password);
                    s.KeepAlive = server.KeepAlive;
                }
            }
        }

        /// <summary>
        /// Removes a server, or a group with all groups and servers inside.
        /// </summary>
        /// <returns>False when no entry has this id.</returns>
        public bool Remove(int id)
        {
            lock (_sync)
            {
                if (_store.Servers.RemoveAll(s => s.ID == id) > 0)
                {
                    return true;
                }
                if (_store.Groups.RemoveAll(g => g.ID == id) == 0)
                {
                    return false;
                }
                foreach (int child in _store.Groups.Where(g => g.ParentID == id).Select(g => g.ID).ToList())
                {
                    Remove(child);
                }
                _store.Servers.RemoveAll(s => s.ParentID == id);
                return true;
            }
        }

        /// <summary>
        /// Writes the store to disk.
        /// </summary>
        public void Save()
        {
            lock (_sync)
            {
                Directory.CreateDirectory(_folder);
                File.WriteAllText(_path, JsonSerializer.Serialize(_store, new JsonSerializerOptions { WriteIndented = true }));
                IsFreshConfig = false;
            }
        }

        private bool IsGroup(int id) => id == 0 || _store.Groups.Exists(g => g.ID == id);

        private ServerConfig ToConfig(ServerRecord s) => new ServerConfig(s.ID, s.ParentID, s.Name)
        {
            Host = s.Host,
            Username = s.Username,
            Password = ToolBox.SecureStringConverter(s.Password),
            KeepAlive = s.KeepAlive
        };

        private sealed class Store
        {
            public int NextID { get; set; } = 1;
            public List<GroupRecord> Groups { get; set; } = new List<GroupRecord>();
            public List<ServerRecord> Servers { get; set; } = new List<ServerRecord>();
        }

        private sealed class GroupRecord
        {
            public int ID { get; set; }
            public int ParentID { get; set; }
            public string Name { get; set; }
            public bool Expanded { get; set; }
        }

        private sealed class ServerRecord
        {
            public int ID { get; set; }
            public int ParentID { get; set; }
            public string Name { get; set; }
            public string Host { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public bool KeepAlive { get; set; }
        }
    }
}
