/*
 * Runs an external program to completion and collects its output lines. It also builds argument
 * strings with an optional "-s" device prefix and opens links or paths with the operating system's
 * default handler. ExecuteBGv2 drives a RealTimeBGExeV2: it subscribes to both line events, starts
 * the process, then waits under a timeout and a cancellation token, returning the lines only if
 * the process finished in time. The opener methods choose a launcher from
 * PlatformDetector.CurrentOS and swallow any failure to start it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using AndroidCtrl.Internal;
using AndroidCtrl.Tools;


namespace AndroidCtrl.ProcessModels
{
    public static class General
    {
        #region Methods (9)

        /// <summary>
        /// Convenience overloads: each passes null for a missing handler and CancellationToken.None
        /// for a missing token. A timeout of -1 waits without limit.
        /// </summary>
        public static IEnumerable<string> ExecuteBGv2(string binary, string args, int timeout = -1) =>
            ExecuteBGv2(binary, args, default(ProcessResponseEventHandler), CancellationToken.None, timeout);
        public static IEnumerable<string> ExecuteBGv2(string binary, string args, CancellationToken cancellationToken, int timeout = -1) =>
            ExecuteBGv2(binary, args, default(ProcessResponseEventHandler), cancellationToken, timeout);
        public static IEnumerable<string> ExecuteBGv2(string binary, string args, ProcessResponseEventHandler responseEventHandler, int timeout = -1) =>
            ExecuteBGv2(binary, args, responseEventHandler, CancellationToken.None, timeout);
        public static IEnumerable<string> ExecuteBGv2(string binary, string args, ProcessResponseEventHandler responseEventHandler,
                                                      CancellationToken cancellationToken, int timeout = -1)
        {
            if (string.IsNullOrEmpty(binary))            throw ExFactory.ArgumentNullOrEmpty(nameof(binary), typeof(string));
            if (string.IsNullOrEmpty(args))              throw ExFactory.ArgumentNullOrEmpty(nameof(args),   typeof(string));
            // cmd.exe is given as a bare name, so it skips the File.Exists check that every other
            // binary must pass.
            if ((binary != "cmd.exe") && !File.Exists(binary))  throw ExFactory.FileNotFound(binary);

            List<string> res = new List<string>();

            using (IRealTimeBG bg = new RealTimeBGExeV2(binary, args))
            {
                // Both handlers run on the reader tasks for standard error and standard output, so
                // additions to res are locked. Error lines and output lines appear in res in
                // whatever order those tasks add them. Empty error lines are dropped, while the
                // output handler keeps empty lines and drops only null. Once cancellation is
                // requested, further lines are ignored.
                bg.ErrorEventHandler  += (s, e) => { if (string.IsNullOrEmpty(e.Data) || cancellationToken.IsCancellationRequested) return;

                                                     lock (res) res.Add(e.Data);
                                                     responseEventHandler?.Invoke("error",  new ProcessResponseEventArgs(bg.ID, e.Data)); };
                bg.OutputEventHandler += (s, e) => { if (e.Data is null || cancellationToken.IsCancellationRequested) return;

                                                     lock (res) res.Add(e.Data);
                                                     responseEventHandler?.Invoke("output", new ProcessResponseEventArgs(bg.ID, e.Data)); };

                bg.Start();
                // The registration kills the process as soon as the token is cancelled, which
                // releases the wait below; disposing it afterwards stops the callback from firing
                // on a later cancel.
                using (cancellationToken.Register(() => { if (bg.IsAlive) bg.Kill(); }))
                {
                    // On timeout or cancellation, the lines collected so far are discarded and an
                    // empty sequence is returned; the process is killed if still running.
                    if (bg.WaitForExit(timeout) && (! cancellationToken.IsCancellationRequested))
                        return res;
                    else
                        if (bg.IsAlive) bg.Kill();
                }
            }

            return Enumerable.Empty<string>();
        }

        public static string FormProcessArgs(IEnumerable<string> args) =>
            string.Join(' ', args);
        /// <summary>
        /// A null or empty deviceID returns args unchanged; otherwise args follows "-s" and the
        /// device ID passed through Quote.
        /// </summary>
        public static string FormProcessArgs(string deviceID, string args) =>
            string.IsNullOrEmpty(deviceID) ? args : $@"-s {deviceID.Quote()} {args}";
        public static string FormProcessArgs(string deviceID, IEnumerable<string> args) =>
            FormProcessArgs(deviceID, string.Join(' ', args));

        /// <summary>
        /// Open a link in the browser
        /// </summary>
        public static void OpenInBrowser(string link)
        {
            if (string.IsNullOrEmpty(link)) throw ExFactory.ArgumentNullOrEmpty(nameof(link), typeof(string));

            if (! Regex.IsMatch(link, @"^(http|ftp)(s)?://.*")) link = $@"http://{link}";

            try
            {
                switch (PlatformDetector.CurrentOS)
                {
                    // Other RuntimeOS values match no case, so nothing is opened; any exception
                    // from Process.Start is swallowed by the empty catch.
                    case RuntimeOS.Linux:      Process.Start(@"xdg-open", link)?.Dispose(); break;
                    case RuntimeOS.MacOSX:     Process.Start(@"open",     link)?.Dispose(); break;
                    case RuntimeOS.Windows:
                        // UseShellExecute lets Windows open the URL with its registered handler
                        // instead of trying to run it as an executable.
                        var psi = new ProcessStartInfo(link)
                        {
                            UseShellExecute = true
                        };
                        Process.Start(psi)?.Dispose();
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Open a file or a folder in the explorer
        /// </summary>
        public static void OpenInExplorer(string path)
        {
            if (string.IsNullOrEmpty(path)) throw ExFactory.ArgumentNullOrEmpty(nameof(path), typeof(string));
            // This check throws before the launch try block, so a missing path raises FileNotFound
            // rather than being swallowed like a launch failure.
            if ((! File.Exists(path)) && (! Directory.Exists(path))) throw ExFactory.FileNotFound(path);

            try
            {
                switch (PlatformDetector.CurrentOS)
                {
                    // The argument-list overload passes path as a single argument, so spaces in it
                    // need no quoting.
                    case RuntimeOS.Linux:     Process.Start(@"xdg-open",    new[] { path })?.Dispose(); break;
                    case RuntimeOS.MacOSX:    Process.Start(@"open",        new[] { path })?.Dispose(); break;
                    case RuntimeOS.Windows:   Process.Start(@"explorer.exe",path)?.Dispose(); break; // notice no quote of path here!
                }
            }
            catch { }
        }

        #endregion Methods
    }
}
