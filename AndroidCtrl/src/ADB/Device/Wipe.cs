/*
 * Deletes the contents of fixed device directories through Su, so commands get the su prefix when
 * root is available; each method reports true only for exit code 0.
 */
using AndroidCtrl.ADB.Device.IO;

namespace AndroidCtrl.ADB.Device
{
    public sealed class Wipe
    {
        private readonly IADBClient _adb;

        internal Wipe( IADBClient adb ) { _adb = adb; }

        /// <summary>
        /// The glob sits outside the quoted path, so the shell expands it to the entries inside the
        /// directory and the directory itself remains.
        /// </summary>
        public bool Cache() => ( _adb.Device.Su.ShellCmdHRes("rm -r '/cache/'*", timeout: - 1) == 0 );

        public bool Dalvik() => ( _adb.Device.Su.ShellCmdHRes("rm -r '/data/dalvik-cache/'*", timeout: -1 ) == 0 );

        public bool Data() => ( _adb.Device.Su.ShellCmdHRes("rm -r '/data/'*", timeout: -1 ) == 0 );

        public bool Tmp() => ( _adb.Device.Su.ShellCmdHRes( $"rm -r {UPath.GetTempPath().Quote( rmLB: false )}/*", timeout: -1 ) == 0 );
    }
}
