using System.Collections.Generic;
using System.Threading;
using AndroidCtrl.ADB.Device.IO;

namespace AndroidCtrl.ADB.Device.BusyBox
{
    /// <summary>
    /// This a find class for the busybox executable find tool
    /// </summary>
    public sealed class Find
    {
        private readonly IADBClient _adb;

        #region Constructor

        /// <summary>
        /// New instance
        /// </summary>
        /// <param name="adb"></param>
        internal Find(IADBClient adb)
        {
            _adb = adb;
        }
        #endregion Constructor

        #region Search All

        /// <summary>
        /// Searches for ALL items -inside- the specified remote folder that match the specified name.
        /// </summary>
        /// <param name="remoteFolder">The remote folder.</param>
        /// <param name="item">The item.</param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        public IEnumerable<string> All(string remoteFolder, string item, CancellationToken cancellationToken = default)
        {
            return Seeker(remoteFolder, item, null, cancellationToken);
        }

        /// <summary>Searches for the block device file</summary>
        /// <param name="remoteFolder"></param>
        /// <param name="item"></param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <returns></returns>
        public IEnumerable<string> BlockDeviceFile(string remoteFolder, string item, CancellationToken cancellationToken = default)
        {
            return Seeker(remoteFolder, item, "b", cancellationToken);
        }

        /// <summary>Searches for the character device file</summary>
        /// <param name="remoteFolder"></param>
        /// <param name="item"></param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <returns></returns>
        public IEnumerable<string> CharacterDeviceFile(string remoteFolder, string item, CancellationToken cancellationToken = default)
        {
            return Seeker(remoteFolder, item, "c", cancellationToken);
        }

        /// <summary>Searches for the directory</summary>
        /// <param name="remoteFolder"></param>
        /// <param name="item"></param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <returns></returns>
        public IEnumerable<string> Directory(string remoteFolder, string item, CancellationToken cancellationToken = default)
        {
            return Seeker(remoteFolder, item, "d", cancellationToken);
        }

        /// <summary>Searches for the file</summary>
        /// <param name="remoteFolder"></param>
        /// <param name="item"></param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <returns></returns>
        public IEnumerable<string> File(string remoteFolder, string item, CancellationToken cancellationToken = default)
        {
            return Seeker(remoteFolder, item, "f", cancellationToken);
        }

        /// <summary>Searches for the link</summary>
        /// <param name="remoteFolder"></param>
        /// <param name="item"></param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <returns></returns>
        public IEnumerable<string> Link(string remoteFolder, string item, CancellationToken cancellationToken = default)
        {
            return Seeker(remoteFolder, item, "l", cancellationToken);
        }

        /// <summary>Searches for the named pipe(FIFO)</summary>
        /// <param name="remoteFolder"></param>
        /// <param name="item"></param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <returns></returns>
        public IEnumerable<string> NamedPipe(string remoteFolder, string item, CancellationToken cancellationToken = default)
        {
            return Seeker(remoteFolder, item, "p", cancellationToken);
        }

        /// <summary>Searches for the unix domain socket</summary>
        /// <param name="remoteFolder"></param>
        /// <param name="item"></param>
        /// <param name="cancellationToken">Propagates notification that operations should be canceled</param>
        /// <returns></returns>
        public IEnumerable<string> UnixDomainSocket(string remoteFolder, string item, CancellationToken cancellationToken = default)
        {
            return Seeker(remoteFolder, item, "s", cancellationToken);
        }
        #endregion Search All

        #region Seeker

        private IEnumerable<string> Seeker(string remoteFolder, string item, string type, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrEmpty(remoteFolder) && !string.IsNullOrEmpty(item))
            {
                if (string.IsNullOrEmpty(type))
                {
                    return _adb.Device.BusyBox.ShellCmd($"find {UPath.AdjustDirectory(remoteFolder, QuoteMode.Double)} -iname {UPath.Quote(item, QuoteMode.Double, false)} 2>/dev/null", cancellationToken, -1);
                }
                else
                {
                    return _adb.Device.BusyBox.ShellCmd($"find {UPath.AdjustDirectory(remoteFolder, QuoteMode.Double)} -iname {UPath.Quote(item, QuoteMode.Double, false)} -type {type} 2>/dev/null", cancellationToken, -1);
                }
            }
            return System.Linq.Enumerable.Empty<string>();
        }
        #endregion Seeker
    }
}
