/*
 * Describes one file transfer or file operation between a source and a destination device path.
 * Consumers can only read it, but it raises change notifications and can be serialized, so
 * observers can follow Mode, State and Progress while it runs.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace AndroidCtrl.ADB.Device.IO
{
    public interface ITransferMessage : INotifyPropertyChanged, ISerializable
    {
        #region Properties

        string DestDeviceID
        {
            get;
        }

        string DestPath
        {
            get;
        }

        /// <summary>
        /// Nullable, unlike StartTime, so a transfer that has not finished can have no end time.
        /// </summary>
        DateTime? EndTime
        {
            get;
        }

        TransferMode Mode
        {
            get;
        }

        double Progress
        {
            get;
        }

        long Size
        {
            get;
        }

        string SrcDeviceID
        {
            get;
        }

        string SrcPath
        {
            get;
        }

        DateTime StartTime
        {
            get;
        }

        TransferState State
        {
            get;
        }

        #endregion
    }
}
