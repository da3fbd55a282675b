/*
 * Event data carrying one line of shell output in Data, together with the PID value it was created
 * with.
 */
using System;

namespace AndroidCtrl.ADB.Device.Shell
{
    public class ShellDataEventArgs : EventArgs
    {
        public ShellDataEventArgs(int pid, string data)
        {
            Data = data;
            PID = pid;
        }

        #region Properties
        public string Data {
            get;
        }

        public int PID {
            get;
        }
        #endregion
    }
}
