using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Shell
{
    /// <remarks>
    /// Shell Protocol
    /// https://android.googlesource.com/platform/system/core/+/master/shell_and_utils.md#Shell-Protocol
    /// The Shell Protocol
    /// adbd supports two protocols for shell commands: the “simple” protocol for use by 
    /// minimal devices with no spare storage or buffer RAM, and the shell protocol for use 
    /// by standard Android devices.
    /// 
    /// The purpose of the shell protocol is to:
    /// *) separate stdin / out / err streams
    /// *) exchange the return code
    ///
    /// The protocol itself is binary, with the packet format:
    /// +===+==========+========================+
    /// | 1 | 4        |  Variable              |
    /// |---+----------+------------------------|
    /// | ID| LENGTH   | DATA                   |
    /// +===+==========+========================+
    /// ID is 1 byte, either:
    ///     0 - STDIN data
    ///     1 - STDOUT data
    ///     2 - STDERR data
    ///     3 - EXIT information
    ///     4 - CLOSE STDIN
    ///     5 - WINDOW SIZE CHANGE
    ///
    /// LENGTH is 32-bit little-endian data length (including zero!)
    /// DATA is LENGTH bytes, interpretation depends on ID
    /// 
    /// Unlike all of the other int values in the ADB protocol, LENGTH here is little-endian, 
    /// not big-endian.
    /// 
    /// Implementations should tolerate receiving multiple packets for a single stream in 
    /// a single buffer.
    ///
    /// ID:		0 (STDIN)
    /// DATA:		stdin data
    ///
    /// ID:		1 (STDOUT)
    /// DATA:		stdout data
    ///
    /// ID:		2 (STDERR)
    /// DATA:		stderr data
    ///
    /// ID:		3 (EXIT)
    /// LENGTH:	1
    /// DATA:		single byte exit code (0-255)
    ///
    /// ID:		4 (CLOSE-STDIN)
    /// LENGTH:	0
    /// DATA:		
    /// </remarks>
    public enum ShellPacket : byte
    {
        StdIn = 0,

        StdOut = 1,

        StdErr = 2,

        Exit = 3,

        CloseStdIn = 4,

        WindowSizeChange = 5,

        Invalid = 255
    }
}
