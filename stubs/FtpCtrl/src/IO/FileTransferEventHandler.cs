/*
 * Stand-in for the outside FtpCtrl library: the handler of transfer notifications. It is raised
 * once when a transfer starts and once with its final state.
 */
namespace FtpCtrl.IO
{
    /// <summary>
    /// Handles the start and the end of a file transfer.
    /// </summary>
    public delegate void FileTransferEventHandler(object sender, FileTransferEventArgs e);
}
