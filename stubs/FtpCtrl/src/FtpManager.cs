/*
 * Stand-in for the outside FtpCtrl library: FtpManager, the registry of FTP clients. Each client is
 * kept under a unique id; Remove and Destroy disconnect and dispose the clients they drop.
 */
using System;
using System.Collections.Generic;

namespace FtpCtrl
{
    /// <summary>
    /// Registry of the FTP clients in use.
    /// </summary>
    public static class FtpManager
    {
        private static readonly object _sync = new object();
        private static readonly Dictionary<string, FtpClient> _clients = new Dictionary<string, FtpClient>(StringComparer.Ordinal);

        /// <summary>
        /// Version of this library.
        /// </summary>
        public static Version Version => typeof(FtpManager).Assembly.GetName().Version;

        /// <summary>
        /// Creates and registers a client. A taken id gets a " (n)" suffix; the client's <see cref="IFtpClient.ID"/> is the id in use.
        /// </summary>
        /// <param name="id">Preferred id.</param>
        public static IFtpClient Register(string id)
        {
            lock (_sync)
            {
                string name = string.IsNullOrEmpty(id) ? "ftp" : id, key = name;
                for (int n = 1; _clients.ContainsKey(key); n++)
                {
                    key = $"{name} ({n})";
                }
                return _clients[key] = new FtpClient(key);
            }
        }

        /// <summary>
        /// The registered client of this id, or null.
        /// </summary>
        public static IFtpClient Get(string id)
        {
            lock (_sync)
            {
                return id != null && _clients.TryGetValue(id, out FtpClient client) ? client : null;
            }
        }

        /// <summary>
        /// Disconnects and unregisters a client.
        /// </summary>
        /// <returns>False when no client has this id.</returns>
        public static bool Remove(string id)
        {
            FtpClient client;
            lock (_sync)
            {
                if (id == null || !_clients.Remove(id, out client))
                {
                    return false;
                }
            }
            client.Dispose();
            return true;
        }

        /// <summary>
        /// Disconnects and disposes every client.
        /// </summary>
        public static void Destroy()
        {
            List<FtpClient> clients;
            lock (_sync)
            {
                clients = new List<FtpClient>(_clients.Values);
                _clients.Clear();
            }
            foreach (FtpClient client in clients)
            {
                client.Dispose();
            }
        }
    }
}
