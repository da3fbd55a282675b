/*
 * Stand-in for the outside FtpCtrl library: a group of the stored server list.
 */
namespace FtpCtrl.Config
{
    /// <summary>
    /// A group of servers; groups nest.
    /// </summary>
    public sealed class GroupConfig : ConfigEntry
    {
        internal GroupConfig(int id, int parentId, string name, bool expanded) : base(id, parentId, name)
        {
            Expanded = expanded;
        }

        /// <summary>
        /// Whether the group is expanded in the server manager.
        /// </summary>
        public bool Expanded { get; set; }
    }
}
