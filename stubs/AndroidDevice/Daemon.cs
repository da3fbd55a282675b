// Stand-in for an Android device: its boot state (device, recovery, sideload, rescue, bootloader...),
// adbd's restarts (root/unroot, tcpip/usb, reboot) and the connections it takes on its ports.
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;

namespace AndroidDevice
{
    internal sealed partial class Device
    {
        /// <summary>The states in which adbd runs; in bootloader and fastboot the bootloader answers fastboot instead.</summary>
        private static readonly string[] ADB_STATES = ["device", "recovery", "sideload", "rescue"];
        private static readonly string[] FASTBOOT_STATES = ["bootloader", "fastboot"];
        private const int RESTART_MS = 300, BOOT_MS = 1000;

        private readonly ConcurrentDictionary<TcpClient, byte> _connections = new();
        private TaskCompletionSource _up = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private TcpListener? _tcpip;

        /// <summary>
        /// The state the banner shows (device, recovery, sideload, rescue), or bootloader/fastboot
        /// (fastboot is answered), or download/dfu (nothing is answered).
        /// </summary>
        public string State { get; private set; }

        /// <summary>True while adbd runs as root (service.adb.root 1 on a debuggable build when adbd started).</summary>
        public bool AdbdRoot { get; private set; }

        /// <summary>Set by reboot:sideload-auto-reboot: the device boots Android after the sideload.</summary>
        public bool SideloadAutoReboot { get; set; }

        /// <summary>The device is up: adbd starts, as its properties say.</summary>
        public async Task Boot()
        {
            await StartAdbd();
            _up.TrySetResult();
        }

        /// <summary>Takes the connections of a listener until it stops.</summary>
        public async Task AcceptAll(TcpListener listener)
        {
            try
            {
                while (true) _ = Accept(await listener.AcceptTcpClientAsync());
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException) { }
        }

        /// <summary>
        /// Serves one TCP connection once the device is up: fastboot ("FB01") while the bootloader
        /// runs, adb while adbd runs; anything else is closed.
        /// </summary>
        private async Task Accept(TcpClient client)
        {
            using (client)
            {
                client.NoDelay = true;
                await _up.Task;
                var head = new byte[4];
                int n = 0;
                for (int i = 0; i < 100 && (n = await client.Client.ReceiveAsync(head, SocketFlags.Peek)) is > 0 and < 4; ++i) await Task.Delay(10);
                bool fastboot = n == 4 && Encoding.ASCII.GetString(head) == "FB01";
                if (fastboot && FASTBOOT_STATES.Contains(State))
                {
                    await new Fastboot(this, client.GetStream()).Serve();
                }
                else if (!fastboot && n > 0 && ADB_STATES.Contains(State))
                {
                    _connections[client] = 0;
                    try { await new AdbConnection(this, client).RunAsync(); }
                    finally { _connections.TryRemove(client, out _); }
                }
            }
        }

        /// <summary>Restarts adbd after its properties changed (root:, unroot:, tcpip:, usb:).</summary>
        public void RestartAdbd() => Restart(RESTART_MS, StartAdbd);

        /// <summary>Reboots into a state. Runtime properties start afresh, so adbd is not root and listens on USB only.</summary>
        public void Reboot(string state) => Restart(BOOT_MS, async () =>
        {
            State = state;
            await SetProp("service.adb.root", "0");
            await SetProp("service.adb.tcp.port", "0");
            await RemountSystem("ro");
            VerityActive = Verity();
            await StartAdbd();
        });

        /// <summary>Remounts /system and /vendor (where mounted) ro or rw with the device's mount.</summary>
        public Task<(int Code, string Output, string Error)> RemountSystem(string mode) =>
            RunAsRootAsync("for m in /system /vendor; do ! grep -q \" $m \" /proc/mounts || mount -o \"$1,remount\" $m || exit; done", mode);

        /// <summary>A property's value, as the device's getprop prints it.</summary>
        public async Task<string> GetProp(string name) => (await RunAsync("exec getprop \"$1\"", name)).Output.Trim();

        /// <summary>Sets a property with the device's setprop, as adbd (root) does.</summary>
        public Task SetProp(string name, string value) => RunAsRootAsync("exec setprop \"$1\" \"$2\"", name, value);

        /// <summary>Runs a shell script in the device root as root; returns its exit code, stdout and stderr.</summary>
        public async Task<(int Code, string Output, string Error)> RunAsRootAsync(string script, params string[] args)
        {
            using var p = Start(script, root: true, cmdArgs: args);
            p.StandardInput.Close();
            var output = p.StandardOutput.ReadToEndAsync();
            var error = p.StandardError.ReadToEndAsync();
            await p.WaitForExitAsync();
            return (p.ExitCode, await output, await error);
        }

        /// <summary>
        /// adbd (or the whole device) goes down once the service's own reply is out: every adb
        /// connection ends and new ones wait until change has run after ms milliseconds.
        /// </summary>
        private void Restart(int ms, Func<Task> change)
        {
            TaskCompletionSource up;
            lock (_connections)
            {
                if (_up.Task.IsCompleted) _up = new(TaskCreationOptions.RunContinuationsAsynchronously);
                up = _up;
            }
            _ = Task.Run(async () =>
            {
                await Task.Delay(100);
                _tcpip?.Stop();
                _tcpip = null;
                foreach (var c in _connections.Keys) c.Close();
                await Task.Delay(ms);
                try { await change(); }
                catch (Exception e) when (e is SocketException or IOException) { Console.WriteLine($"restart: {e.Message}"); }
                finally { up.TrySetResult(); }
            });
        }

        /// <summary>adbd starts: as root when service.adb.root is 1 on a debuggable build, on TCP as well when service.adb.tcp.port is set.</summary>
        private async Task StartAdbd()
        {
            AdbdRoot = await GetProp("service.adb.root") == "1" && await GetProp("ro.debuggable") == "1";
            if (!int.TryParse(await GetProp("service.adb.tcp.port"), out int port) || port <= 0 || !ADB_STATES.Contains(State)) return;
            _tcpip = new TcpListener(Address, port);
            _tcpip.Start();
            _ = AcceptAll(_tcpip);
        }
    }
}
