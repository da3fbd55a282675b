/*
 * Stand-in for the outside FtpCtrl library: the transfer progress object. FluentFTP reports its
 * progress here; a transfer made of two steps (download, then upload) maps each step onto its half.
 */
using System;
using System.ComponentModel;
using FluentFTP;

namespace FtpCtrl.IO
{
    internal sealed class TransferMessage : ITransferMessage, IProgress<FtpProgress>
    {
        private TransferState _state = TransferState.Pending;
        private double _progress;

        internal TransferMessage(string srcPath, string destPath, long size)
        {
            SrcPath = srcPath;
            DestPath = destPath;
            Size = size;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string SrcPath { get; }

        public string DestPath { get; }

        public long Size { get; }

        public TransferState State
        {
            get => _state;
            set
            {
                if (_state != value)
                {
                    _state = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));
                }
            }
        }

        public double Progress
        {
            get => _progress;
            private set
            {
                if (_progress != value)
                {
                    _progress = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
                }
            }
        }

        /// <summary>
        /// Start and share of the running step, in percent of the whole transfer.
        /// </summary>
        internal double StepOffset { get; set; }

        internal double StepShare { get; set; } = 100;

        public void Report(FtpProgress value)
        {
            if (value.Progress >= 0)
            {
                Progress = StepOffset + value.Progress * StepShare / 100;
            }
        }

        internal void Complete()
        {
            Progress = 100;
            State = TransferState.Completed;
        }
    }
}
