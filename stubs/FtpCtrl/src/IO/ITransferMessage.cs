/*
 * Stand-in for the outside FtpCtrl library: the progress object of one file transfer.
 */
using System.ComponentModel;

namespace FtpCtrl.IO
{
    /// <summary>
    /// Progress of one file transfer; raises PropertyChanged for <see cref="Progress"/> and <see cref="State"/>.
    /// </summary>
    public interface ITransferMessage : INotifyPropertyChanged
    {
        /// <summary>
        /// Source path.
        /// </summary>
        string SrcPath { get; }

        /// <summary>
        /// Destination path.
        /// </summary>
        string DestPath { get; }

        /// <summary>
        /// Size in bytes, 0 when unknown.
        /// </summary>
        long Size { get; }

        /// <summary>
        /// Transfer state.
        /// </summary>
        TransferState State { get; }

        /// <summary>
        /// Progress from 0 to 100.
        /// </summary>
        double Progress { get; }
    }
}
