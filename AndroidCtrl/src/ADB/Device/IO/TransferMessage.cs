using System;
using System.Runtime.Serialization;
using AndroidCtrl.Internal;

namespace AndroidCtrl.ADB.Device.IO
{
    /// <summary>
    /// Progress and state of one file operation (copy, move, pull, push, delete, create, sideload).
    /// It is handed once through <see cref="FileTransferEventHandler"/> and then updated in place, so a
    /// listener follows it through <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>.
    /// </summary>
    [Serializable]
    public class TransferMessage : INotify, ITransferMessage
    {
        #region Fields

        private DateTime? _endTime;
        private double _progress;
        private long _position;
        private TransferState _state;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferMessage"/> class for an operation on one device.
        /// </summary>
        /// <param name="mode">The operation.</param>
        /// <param name="srcDeviceID">The device.</param>
        /// <param name="srcPath">The source path.</param>
        /// <param name="destPath">The destination path; <see langword="null"/> if there is none.</param>
        /// <param name="state">The initial state.</param>
        /// <param name="size">The size in bytes; <c>-1</c> if unknown (e.g. a directory).</param>
        /// <param name="progress">The initial progress in percent.</param>
        public TransferMessage(TransferMode mode, string srcDeviceID, string srcPath, string? destPath, TransferState state, long size, double progress)
            : this(mode, srcDeviceID, srcPath, srcDeviceID, destPath, state, size, progress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferMessage"/> class for an operation between two devices.
        /// </summary>
        /// <param name="mode">The operation.</param>
        /// <param name="srcDeviceID">The source device.</param>
        /// <param name="srcPath">The source path.</param>
        /// <param name="destDeviceID">The destination device.</param>
        /// <param name="destPath">The destination path; <see langword="null"/> if there is none.</param>
        /// <param name="state">The initial state.</param>
        /// <param name="size">The size in bytes; <c>-1</c> if unknown (e.g. a directory).</param>
        /// <param name="progress">The initial progress in percent.</param>
        public TransferMessage(TransferMode mode, string srcDeviceID, string srcPath, string destDeviceID, string? destPath, TransferState state, long size, double progress)
        {
            Mode = mode;
            SrcDeviceID = srcDeviceID;
            SrcPath = srcPath;
            DestDeviceID = destDeviceID;
            DestPath = destPath ?? string.Empty;
            Size = size;
            StartTime = DateTime.Now;
            _state = state;
            _progress = progress;
        }

        #endregion Constructor

        #region Properties

        /// <inheritdoc/>
        public string DestDeviceID { get; }

        /// <inheritdoc/>
        public string DestPath { get; }

        /// <inheritdoc/>
        public DateTime? EndTime => _endTime;

        /// <inheritdoc/>
        public TransferMode Mode { get; }

        /// <summary>
        /// Gets the number of bytes transferred so far.
        /// </summary>
        public long Position => _position;

        /// <summary>
        /// Gets the progress in percent (0 to 100); stays as it is while <see cref="Size"/> is unknown.
        /// </summary>
        public double Progress => _progress;

        /// <inheritdoc/>
        public long Size { get; }

        /// <inheritdoc/>
        public string SrcDeviceID { get; }

        /// <inheritdoc/>
        public string SrcPath { get; }

        /// <inheritdoc/>
        public DateTime StartTime { get; }

        /// <inheritdoc/>
        public TransferState State => _state;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets the number of bytes transferred so far and the <see cref="Progress"/> from it.
        /// </summary>
        /// <param name="transferredBytes">The running byte count.</param>
        public void UpdateProgress(long transferredBytes)
        {
            _position = transferredBytes;
            OnPropertyChanged(nameof(Position));
            if (Size > 0)
            {
                _progress = Math.Min(100.0, transferredBytes * 100.0 / Size);
                OnPropertyChanged(nameof(Progress));
            }
        }

        /// <summary>
        /// Sets the <see cref="State"/>; a final state (<see cref="TransferState.Done"/>, <see cref="TransferState.Error"/>,
        /// <see cref="TransferState.Canceled"/>) also sets the <see cref="EndTime"/>.
        /// </summary>
        /// <param name="state">The new state.</param>
        public void UpdateState(TransferState state)
        {
            _state = state;
            OnPropertyChanged(nameof(State));
            if (state is TransferState.Done or TransferState.Error or TransferState.Canceled)
            {
                _endTime = DateTime.Now;
                OnPropertyChanged(nameof(EndTime));
                if (state == TransferState.Done && _progress < 100.0)
                {
                    _progress = 100.0;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        #endregion Methods

        #region ISerializable

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferMessage" /> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> object with the serialized data.</param>
        /// <param name="context">The context of the serialization event.</param>
        /// <exception cref="ArgumentNullException"></exception>
        protected TransferMessage(SerializationInfo info, StreamingContext context)
        {
            if (info == null) { throw ExFactory.ArgumentNull(nameof(info), typeof(SerializationInfo)); }
            Mode = (TransferMode)info.GetInt32(nameof(Mode));
            SrcDeviceID = info.GetString(nameof(SrcDeviceID)) ?? string.Empty;
            SrcPath = info.GetString(nameof(SrcPath)) ?? string.Empty;
            DestDeviceID = info.GetString(nameof(DestDeviceID)) ?? string.Empty;
            DestPath = info.GetString(nameof(DestPath)) ?? string.Empty;
            Size = info.GetInt64(nameof(Size));
            StartTime = info.GetDateTime(nameof(StartTime));
            _endTime = (DateTime?)info.GetValue(nameof(EndTime), typeof(DateTime?));
            _position = info.GetInt64(nameof(Position));
            _progress = info.GetDouble(nameof(Progress));
            _state = (TransferState)info.GetInt32(nameof(State));
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo" /> object with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> object to populate with data.</param>
        /// <param name="context">The destination (see <see cref="StreamingContext" />) for this serialization.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) { throw ExFactory.ArgumentNull(nameof(info), typeof(SerializationInfo)); }
            info.AddValue(nameof(Mode), (int)Mode);
            info.AddValue(nameof(SrcDeviceID), SrcDeviceID);
            info.AddValue(nameof(SrcPath), SrcPath);
            info.AddValue(nameof(DestDeviceID), DestDeviceID);
            info.AddValue(nameof(DestPath), DestPath);
            info.AddValue(nameof(Size), Size);
            info.AddValue(nameof(StartTime), StartTime);
            info.AddValue(nameof(EndTime), _endTime, typeof(DateTime?));
            info.AddValue(nameof(Position), _position);
            info.AddValue(nameof(Progress), _progress);
            info.AddValue(nameof(State), (int)_state);
        }

        #endregion ISerializable
    }
}
