/*
 * Stand-in for the outside FtpCtrl library: the state of one file transfer.
 */
namespace FtpCtrl.IO
{
    /// <summary>
    /// State of a file transfer.
    /// </summary>
    public enum TransferState
    {
        Pending,
        Started,
        Completed,
        Cancelled,
        Failed
    }
}
