/*
 * Stand-in for the outside FtpCtrl library: the common part of the entries of the stored server
 * list. Entries are detached copies: ConfigManager.Update writes an edited entry back.
 */
using System;
using FtpCtrl.Contracts;

namespace FtpCtrl.Config
{
    /// <summary>
    /// An entry of the stored server list.
    /// </summary>
    public abstract class ConfigEntry : IConfigEntry, IDisposable
    {
        private protected ConfigEntry(int id, int parentId, string name)
        {
            ID = id;
            ParentID = parentId;
            Name = name;
        }

        /// <inheritdoc/>
        public int ID { get; }

        /// <inheritdoc/>
        public int ParentID { get; }

        /// <inheritdoc/>
        public string Name { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
