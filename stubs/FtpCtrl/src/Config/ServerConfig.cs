/*
 * Stand-in for the outside FtpCtrl library: a server of the stored server list.
 */
using System.Security;

namespace FtpCtrl.Config
{
    /// <summary>
    /// A stored FTP server.
    /// </summary>
    public sealed class ServerConfig : ConfigEntry
    {
        internal ServerConfig(int id, int parentId, string name) : base(id, parentId, name)
        {
        }

        /// <summary>
        /// Host name, optionally followed by ":port".
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Login name.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Login password; dispose the old value before replacing it.
        /// </summary>
        public SecureString Password { get; set; }

        /// <summary>
        /// Keep an idle connection open.
        /// </summary>
        public bool KeepAlive { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Password?.Dispose();
            }
        }
    }
}
