/*
 * Stand-in for the outside FtpCtrl library: the FTP client contract.
 */
using FtpCtrl.IO;

namespace FtpCtrl
{
    /// <summary>
    /// One FTP connection, registered in <see cref="FtpManager"/>.
    /// </summary>
    public interface IFtpClient
    {
        /// <summary>
        /// Registry key of the client.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Server host name, optionally followed by ":port".
        /// </summary>
        string Host { get; set; }

        /// <summary>
        /// Keeps an idle connection open (socket keep-alive and NOOP commands).
        /// </summary>
        bool KeepAlive { get; set; }

        /// <summary>
        /// Whether the control connection is open.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Remote file access.
        /// </summary>
        IFtpIO IO { get; }

        /// <summary>
        /// Sets the login used by <see cref="Connect"/>.
        /// </summary>
        void SetCredentials(string user, string password);

        /// <summary>
        /// Opens the control connection and logs in; throws on failure.
        /// </summary>
        void Connect();

        /// <summary>
        /// Closes the connection.
        /// </summary>
        void Disconnect();
    }
}
