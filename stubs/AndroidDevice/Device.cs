// Stand-in for an Android device: its identity, its device root folder and the processes that run inside it.
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;

namespace AndroidDevice
{
    /// <summary>
    /// The device's own root folder is an Android-shaped tree (system, data, sdcard, cache...)
    /// with Debian's mksh as /system/bin/sh, toybox for the tools and busybox behind su. Every
    /// command runs there in a chroot as the shell user (uid 2000), never on this machine's root.
    /// </summary>
    internal sealed partial class Device
    {
        private const string SETUP = """
            set -e
            cd "$1"
            trap "sh '$2/system/etc/standin-setup.sh' '$2' '$3' || exit 1" EXIT
            mkdir -p system/bin system/xbin system/etc dev etc data/local/tmp data/misc/adb storage/emulated/0 cache mnt
            ln -sfn /storage/emulated/0 sdcard
            cp -f "$(readlink -f /bin/mksh-static)" system/bin/sh
            cp -f /usr/bin/toybox system/bin/toybox
            for a in $(/usr/bin/toybox); do [ "$a" = su ] || ln -sfn toybox "system/bin/$a"; done
            for b in /usr/bin/toybox /bin/busybox; do
              for l in $(ldd "$b" 2>/dev/null | grep -o '/[^ ]*'); do mkdir -p ".${l%/*}"; cp -fL "$l" ".$l"; done
            done
            cp -f /bin/busybox system/xbin/busybox
            chmod 4755 system/xbin/busybox
            cat > system/xbin/su <<'EOF'
            #!/system/bin/sh
            # su of the stand-in device: runs its command (the arguments after -c, joined) or an interactive shell as root.
            case "$1" in
            -v|-V) busybox | head -n 1;;
            -c) shift; exec busybox su root -c "$*";;
            *) exec busybox su root;;
            esac
            EOF
            chmod 755 system/xbin/su
            printf 'root::0:0:root:/:/system/bin/sh\nsystem:x:1000:1000::/:/system/bin/sh\nshell:x:2000:2000::/:/system/bin/sh\n' > etc/passwd
            printf 'root:x:0:\nsystem:x:1000:\nshell:x:2000:\n' > etc/group
            for n in "null 1 3" "zero 1 5" "random 1 8" "urandom 1 9" "tty 5 0"; do set -- $n; [ -e dev/$1 ] || mknod -m 666 dev/$1 c $2 $3; done
            chown 2000:2000 data/local/tmp storage/emulated/0
            chmod 771 data data/local/tmp
            chmod 770 cache
            """;

        private static readonly Dictionary<string, string> ENV = new()
        {
            ["PATH"] = "/sbin:/system/sbin:/system/bin:/system/xbin",
            ["ANDROID_ROOT"] = "/system",
            ["ANDROID_DATA"] = "/data",
            ["EXTERNAL_STORAGE"] = "/sdcard",
            ["TMPDIR"] = "/data/local/tmp",
            ["HOME"] = "/",
        };

        public Device(string root, IPAddress address, Dictionary<string, string> options)
        {
            Root = Path.GetFullPath(root);
            Address = address;
            Auth = options.ContainsKey("auth");
            string Opt(string key, string value) => options.TryGetValue(key, out var v) ? v : value;
            State = Opt("state", "device");
            _identity = $"ro.product.name={Opt("product", "standin")};ro.product.model={Opt("model", "Stand-in")};"
                + $"ro.product.device={Opt("device", "standin")};features={Opt("features", "shell_v2,cmd,stat_v2,ls_v2,fixed_push_mkdir,sendrecv_v2")}";
        }

        private readonly string _identity;

        public IPAddress Address { get; }
        public bool Auth { get; }
        public string Banner => $"{State}::{_identity}";
        public string Root { get; }

        private string AdbKeysPath => Path.Combine(Root, "data/misc/adb/adb_keys");

        /// <summary>Builds (or completes) the device root folder.</summary>
        public void Prepare()
        {
            Directory.CreateDirectory(Root);
            var psi = new ProcessStartInfo("/bin/sh") { ArgumentList = { "-c", SETUP, "sh", Root, AppContext.BaseDirectory, Banner }, RedirectStandardError = true };
            using var p = Process.Start(psi)!;
            string error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new InvalidOperationException($"The device root {Root} could not be made: {error}");
        }

        public IEnumerable<string> AdbKeys() => File.Exists(AdbKeysPath) ? File.ReadAllLines(AdbKeysPath) : [];

        public void AddAdbKey(string key)
        {
            lock (this) File.AppendAllLines(AdbKeysPath, [key]);
        }

        /// <summary>
        /// Starts /system/bin/sh in the device root as the shell user: interactive when cmd is
        /// null, else 'sh -c cmd'. With pty the shell gets a terminal (util-linux script), whose
        /// output holds stdout and stderr; mergeStderr sends stderr to stdout without one.
        /// </summary>
        public Process Start(string? cmd, bool pty = false, bool mergeStderr = false, string term = "dumb", bool root = false, params string[] cmdArgs)
        {
            var args = new List<string> { AdbdRoot || root ? "--userspec=0:0" : "--userspec=2000:2000", Root, "/system/bin/sh" };
            if (cmd is not null) args.AddRange(["-c", mergeStderr ? "exec 2>&1\n" + cmd : cmd, "sh", .. cmdArgs]);
            var psi = new ProcessStartInfo(pty ? "/usr/bin/script" : "/usr/sbin/chroot")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            if (pty) psi.ArgumentList.Add("-qfec");
            if (pty) psi.ArgumentList.Add("exec /usr/sbin/chroot " + string.Join(' ', args.Select(a => "'" + a.Replace("'", "'\\''") + "'")));
            if (pty) psi.ArgumentList.Add("/dev/null");
            else args.ForEach(psi.ArgumentList.Add);
            psi.Environment.Clear();
            foreach (var (k, v) in ENV) psi.Environment[k] = v;
            psi.Environment["TERM"] = term;
            return Process.Start(psi)!;
        }

        /// <summary>Runs a shell script in the device root with $1... = args; returns its exit code, stdout and stderr.</summary>
        public async Task<(int Code, string Output, string Error)> RunAsync(string script, params string[] args)
        {
            using var p = Start(script, cmdArgs: args);
            p.StandardInput.Close();
            var output = p.StandardOutput.ReadToEndAsync();
            var error = p.StandardError.ReadToEndAsync();
            await p.WaitForExitAsync();
            return (p.ExitCode, await output, await error);
        }

        /// <summary>Sets the terminal size ("ROWSxCOLS,XxY") of a shell started with a pty.</summary>
        public static void Resize(Process p, string size)
        {
            // The terminal is the stdin of script's child (the chroot'ed shell).
            var m = Regex.Match(size, @"^(\d+)x(\d+)");
            for (int i = 0; m.Success && i < 20; ++i, Thread.Sleep(50))
            {
                try
                {
                    var kids = File.ReadAllText($"/proc/{p.Id}/task/{p.Id}/children").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (kids.Length > 0 && new FileInfo($"/proc/{kids[0]}/fd/0").LinkTarget is string pts && pts.StartsWith("/dev/pts/"))
                    {
                        Process.Start("/usr/bin/stty", ["-F", pts, "rows", m.Groups[1].Value, "cols", m.Groups[2].Value])?.WaitForExit();
                        return;
                    }
                }
                catch (IOException) { return; }
            }
        }
    }
}
