using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Shell
{
    /// <summary>
    /// Detects the method to use for executing commands 
    /// on the remote shell. This field is constant.
    /// </summary>
    public enum ShellMode
    {
        /// <summary>
        /// None.
        /// </summary>
        None,

        /// <summary>
        /// Ordinary execpt that you cannot control w/stdin when the 
        /// stream is closed or timed out. Use it for simple command 
        /// executions.
        /// </summary>
        CMD,

        /// <summary>
        /// The default way to use the shell as an interactice shell. 
        /// You can write to standard input and redirect the shell 
        /// output to stdout. When the stream is closed the shell 
        /// will return to your program. This is generally the best 
        /// way to issue shell commands without the need to use a full PTY.
        /// </summary>
        Interactive
    }
}
