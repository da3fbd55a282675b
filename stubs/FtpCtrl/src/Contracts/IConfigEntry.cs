/*
 * Stand-in for the outside FtpCtrl library: the contract shared by the entries of the stored server
 * list (groups and servers).
 */
namespace FtpCtrl.Contracts
{
    /// <summary>
    /// An entry of the stored server list.
    /// </summary>
    public interface IConfigEntry
    {
        /// <summary>
        /// Unique id of the entry; 0 is the root.
        /// </summary>
        int ID { get; }

        /// <summary>
        /// Id of the group holding the entry; 0 is the root.
        /// </summary>
        int ParentID { get; }

        /// <summary>
        /// Shown name.
        /// </summary>
        string Name { get; set; }
    }
}
