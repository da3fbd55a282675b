/*
 * Stand-in for the outside FtpCtrl library: the data of a transfer notification.
 */
using System;

namespace FtpCtrl.IO
{
    /// <summary>
    /// Data of a transfer notification.
    /// </summary>
    public class FileTransferEventArgs : EventArgs
    {
        public FileTransferEventArgs(string id, ITransferMessage message)
        {
            ID = id;
            Message = message;
        }

        /// <summary>
        /// Id of the client that transfers.
        /// </summary>
        public string ID { get; }

        /// <summary>
        /// The transfer.
        /// </summary>
        public ITransferMessage Message { get; }
    }
}
