/*
 * Turns PackageInstallArgs flags into short command-line switches, one switch per set flag.
 */
using System.Collections.Generic;

namespace AndroidCtrl.Internal
{
    internal static class PackageInstallArgsExtensions
    {
        /// <summary>
        /// The switches always come out in this fixed order, however the flags were combined:
        /// Reinstall | Downgrade gives ["-d", "-r"]. With no flags set, the array is empty.
        /// </summary>
        public static string[] ToStringArray(this ADB.Device.Manager.PackageInstallArgs args)
        {
            var list = new List<string>();

            if (args.IsSet(ADB.Device.Manager.PackageInstallArgs.Downgrade)) list.Add("-d");
            if (args.IsSet(ADB.Device.Manager.PackageInstallArgs.GrantAll)) list.Add("-g");
            if (args.IsSet(ADB.Device.Manager.PackageInstallArgs.ForwardLock)) list.Add("-l");
            if (args.IsSet(ADB.Device.Manager.PackageInstallArgs.Partial)) list.Add("-p");
            if (args.IsSet(ADB.Device.Manager.PackageInstallArgs.Reinstall)) list.Add("-r");
            if (args.IsSet(ADB.Device.Manager.PackageInstallArgs.SDCard)) list.Add("-s");
            if (args.IsSet(ADB.Device.Manager.PackageInstallArgs.TestPackage)) list.Add("-t");

            return list.ToArray();
        }

        /// <summary>
        /// True only when every bit of flag is set in args. A combined flag needs all its bits, and
        /// a zero flag always counts as set.
        /// </summary>
        public static bool IsSet(this ADB.Device.Manager.PackageInstallArgs args, ADB.Device.Manager.PackageInstallArgs flag)
        {
            return (args & flag) == flag;
        }
    }
}
