/*
 * Wraps one ADB client as a device object: it creates each feature helper on first use, passes it
 * the same client and keeps it for later reads, and runs a few shell queries of its own. Each
 * helper has its own field and lock; OpenRecoveryScript is the exception and is built anew on
 * every read. The SDK level is cached in _sdk and cleared back to -1 whenever the client raises
 * CacheReset. GetIPs reads that level to choose which network listing command to run. Info
 * refreshes the build properties and then collects values from BuildProperties, BusyBox and Su
 * into one record. Uptime parses the shell's uptime output first and then fills any gaps from
 * BusyBox.
 */
using AndroidCtrl.ADB.Device.Dumpsys;
using AndroidCtrl.ADB.Device.BusyBox;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.ADB.Device.Input;
using AndroidCtrl.ADB.Device.Logcat;
using AndroidCtrl.ADB.Device.Manager;
using AndroidCtrl.ADB.Device.Provider;
using AndroidCtrl.ADB.Device.Settings;
using AndroidCtrl.Internal;
using System.Net;
using System.Text.RegularExpressions;
using AndroidCtrl.ADB.Device.Screen;

namespace AndroidCtrl.ADB.Device
{
    /// <summary>
    /// A class to play and control with android device features.
    /// </summary>
    public sealed class Device
    {
        /// <summary>
        /// Each helper field stays null until its property is first read, and after that it holds
        /// the one instance that property returns.
        /// </summary>
        private BuildProperties? _buildProperties;
        private AndroidCtrl.ADB.Device.BusyBox.BusyBox? _busyBox;
        private Daemon? _daemon;
        private AndroidCtrl.ADB.Device.Dumpsys.Dumpsys? _dumpsys;
        private Forensics? _forensics;
        private AndroidCtrl.ADB.Device.Input.Input? _input;
        private AndroidCtrl.ADB.Device.IO.IO? _io;
        private AndroidCtrl.ADB.Device.Logcat.Logcat? _logcat;
        private AndroidCtrl.ADB.Device.Manager.Manager? _manager;
        private Phone? _phone;
        private AndroidCtrl.ADB.Device.Provider.Provider? _provider;
        private AndroidCtrl.ADB.Device.Settings.Settings? _settings;
        private AndroidCtrl.ADB.Device.Screen.Screen? _screen;
        private Su? _su;
        private Wipe? _wipe;

        /// <summary>
        /// The client shared with every helper and with the shell calls below; it is set once in
        /// the constructor.
        /// </summary>
        private readonly IADBClient _adb;
        /// <summary>
        /// A value of -1 means the SDK level is not known yet, so the next GetSDK call reads it
        /// again from the build properties.
        /// </summary>
        private int _sdk = -1;

        /// <summary>
        /// There is one lock per helper, so creating one helper never waits for the creation of
        /// another.
        /// </summary>
        private readonly object syncBuildProperties = new();
        private readonly object syncBusyBox = new();
        private readonly object syncDaemon = new();
        private readonly object syncDumpsys = new();
        private readonly object syncForensics = new();
        private readonly object syncInput = new();
        private readonly object syncIO = new();
        private readonly object syncLogcat = new();
        private readonly object syncManager = new();
        private readonly object syncPhone = new();
        private readonly object syncProvider = new();
        private readonly object syncSettings = new();
        private readonly object syncScreen = new();
        private readonly object syncSu = new();
        private readonly object syncWipe = new();

        /// <summary>
        /// Initialize <see cref="Device" />
        /// </summary>
        public Device(IADBClient adb)
        {
            _adb = adb;
            // The handler drops the cached SDK level so that the next GetSDK call reads it again.
            // The client's event keeps a reference to this Device for as long as the handler stays
            // subscribed.
            _adb.CacheReset += (s, e) => _sdk = -1;
        }

        /// <summary>
        /// Get <see cref="BuildProperties"/>
        /// </summary>
        public BuildProperties BuildProperties
        {
            get
            {
                // The null check outside the lock skips locking once the helper exists. Inside the
                // lock, ??= creates the helper only if it is still null, so two threads that race
                // here both get the same instance. Every helper property below uses this pattern
                // with its own field and lock.
                if (_buildProperties == null)
                    lock (syncBuildProperties) return _buildProperties ??= new BuildProperties(_adb);
                return _buildProperties;
            }
        }

        /// <summary>
        /// Get <see cref="BusyBox"/>
        /// </summary>
        public AndroidCtrl.ADB.Device.BusyBox.BusyBox BusyBox
        {
            get
            {
                if (_busyBox == null)
                    lock (syncBusyBox) return _busyBox ??= new AndroidCtrl.ADB.Device.BusyBox.BusyBox(_adb);
                return _busyBox;
            }
        }

        /// <summary>
        /// Get <see cref="Daemon"/>
        /// </summary>
        public Daemon Daemon
        {
            get
            {
                if (_daemon == null)
                    lock (syncDaemon) return _daemon ??= new Daemon(_adb);
                return _daemon;
            }
        }

        /// <summary>
        /// Get <see cref="Dumpsys"/>
        /// </summary>
        public AndroidCtrl.ADB.Device.Dumpsys.Dumpsys Dumpsys
        {
            get
            {
                if (_dumpsys == null)
                    lock (syncDumpsys) return _dumpsys ??= new AndroidCtrl.ADB.Device.Dumpsys.Dumpsys(_adb);
                return _dumpsys;
            }
        }

        /// <summary>
        /// Get <see cref="Forensics"/>
        /// </summary>
        public Forensics Forensics
        {
            get
            {
                if (_forensics == null)
                    lock (syncForensics) return _forensics ??= new Forensics(_adb);
                return _forensics;
            }
        }

        /// <summary>
        /// Get <see cref="Input"/>
        /// </summary>
        public AndroidCtrl.ADB.Device.Input.Input Input
        {
            get
            {
                if (_input == null)
                    lock (syncInput) return _input ??= new AndroidCtrl.ADB.Device.Input.Input(_adb);
                return _input;
            }
        }

        /// <summary>
        /// Get <see cref="IO"/>
        /// </summary>
        public AndroidCtrl.ADB.Device.IO.IO IO
        {
            get
            {
                if (_io == null)
                    lock (syncIO) return _io ??= new AndroidCtrl.ADB.Device.IO.IO(_adb);
                return _io;
            }
        }

        /// <summary>
        /// Get <see cref="Logcat"/>
        /// </summary>
        public AndroidCtrl.ADB.Device.Logcat.Logcat Logcat
        {
            get
            {
                if (_logcat == null)
                    lock (syncLogcat) return _logcat ??= new AndroidCtrl.ADB.Device.Logcat.Logcat(_adb);
                return _logcat;
            }
        }

        /// <summary>
        /// Get <see cref="Manager"/>
        /// </summary>
        public AndroidCtrl.ADB.Device.Manager.Manager Manager
        {
            get
            {
                if (_manager == null)
                    lock (syncManager) return _manager ??= new AndroidCtrl.ADB.Device.Manager.Manager(_adb);
                // The manager is created only under syncManager, like the other helpers.
                return _manager;
            }
        }

        /// <summary>
        /// Get <see cref="OpenRecoveryScript"/>
        /// </summary>
        public OpenRecoveryScript OpenRecoveryScript { get { return new OpenRecoveryScript(_adb); } }

        /// <summary>
        /// Get <see cref="Phone"/>
        /// </summary>
        public Phone Phone
        {
            get
            {
                if (_phone == null)
                    lock (syncPhone) return _phone ??= new Phone(_adb);
                return _phone;
            }
        }

        /// <summary>
        /// Get <see cref="Provider.Provider"/>
        /// </summary>
        public AndroidCtrl.ADB.Device.Provider.Provider Provider
        {
            get
            {
                if (_provider == null)
                    lock (syncProvider) return _provider ??= new AndroidCtrl.ADB.Device.Provider.Provider(_adb);
                return _provider;
            }
        }

        /// <summary>
        /// Get <see cref="Settings"/>
        /// </summary>
        public AndroidCtrl.ADB.Device.Settings.Settings Settings
        {
            get
            {
                if (_settings == null)
                    lock (syncSettings) return _settings ??= new AndroidCtrl.ADB.Device.Settings.Settings(_adb);
                return _settings;
            }
        }

        /// <summary>
        /// Get <see cref="Screen"/>
        /// </summary>
        public AndroidCtrl.ADB.Device.Screen.Screen Screen
        {
            get
            {
                if (_screen == null)
                    lock (syncScreen) return _screen ??= new(_adb);
                // The target-typed new builds a Screen from the shared client.
                return _screen;
            }
        }

        /// <summary>
        /// Get <see cref="Su"/>
        /// </summary>
        public Su Su
        {
            get
            {
                if (_su == null)
                    lock (syncSu) return _su ??= new Su(_adb);
                return _su;
            }
        }

        /// <summary>
        /// Get <see cref="Wipe"/>
        /// </summary>
        public Wipe Wipe
        {
            get
            {
                if (_wipe == null)
                    lock (syncWipe) return _wipe ??= new Wipe(_adb);
                return _wipe;
            }
        }

        /// <summary>
        /// Print the message queue.
        /// </summary>
        /// <returns>message queue</returns>
        public IEnumerable<string> Dmesg()
        {
            // Returns the dmesg output lines exactly as the client's ShellCmd yields them.
            return _adb.ShellCmd("dmesg");
        }

        /// <summary>
        /// Write kernel ring buffer(dmesg) to file.
        /// </summary>
        /// <param name="remoteFilePath">the location of the file.</param>
        public bool Dmesg(string remoteFilePath)
        {
            // A null or empty path throws before any shell command runs.
            if (string.IsNullOrEmpty(remoteFilePath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(remoteFilePath), typeof(string));

            // Caller.File trims the path, collapses repeated slashes, drops a trailing slash and
            // always wraps the result in double quotes, escaping \ " $ and `. For example,
            // "/sdcard//logs/d.txt/" becomes "/sdcard/logs/d.txt" in quotes. The redirect runs in
            // the device's shell, and the method returns true only for exit code 0.
            return _adb.ShellCmdHRes($"dmesg > {UPath.AdjustFile(remoteFilePath, UPath.Caller.File)}") == 0;
        }

        /// <summary>
        /// Get a list of device IPs with the interface name.
        /// </summary>
        /// <returns>a list of device IPs with the interface name.</returns>
        public IEnumerable<Tuple<string, IPAddress[]>> GetIPs()
        {
            // One list is reused for every interface and cleared per match; ToArray copies it, so
            // each yielded array stays independent.
            List<IPAddress> ips = new();
            string all;

            // SDK 24 and up uses "ip a show", 22 and 23 use ifconfig, and anything lower uses
            // netcfg. That includes -1 when the level is unknown. Because this is an iterator,
            // nothing here runs until enumeration begins.
            int sdk = GetSDK();
            if (sdk >= 24)
            {
                // The lines are joined with newlines so that one multiline pattern can follow an
                // interface header across its indented continuation lines.
                all = string.Join('\n', _adb.ShellCmd("ip a show"));
            }
            else if (sdk >= 22)
            {
                all = string.Join('\n', _adb.ShellCmd("ifconfig"));
            }
            else
            {
                all = string.Join('\n', _adb.ShellCmd("netcfg"));
            }

            // A header is either "N: name: ... state UP", which is ip output where only interfaces
            // marked UP match, or a name at line start followed by whitespace. After it, the
            // pattern crosses following lines that start with whitespace and takes an address that
            // follows "inet", "inet6", "inet addr:" or "UP". The outer + repeats that part, so one
            // header can collect several IP captures in dotted IPv4 or colon-hex form.
            foreach (Match m in Regex.Matches(all, @"(?m)^(?:[0-9]+:\s*(?<IFACE>[-a-z0-9@_]+):.*state\s*UP|(?<IFACE>[a-z0-9]+)(?!:)\s+)(.*\r?\n?(?:^(?!\S).*?\r?\n?)*(?:inet[0-9]*\s(?:addr:\s*)?|UP\s*)(?<IP>(?:[0-9]{1,3}\.){3}[0-9]{1,3}|(?:[0-9a-f]{0,4}:){2,7}[0-9a-f]{0,4}))+", RegexOptions.Compiled))
            {
                ips.Clear();

                foreach (Capture c in m.Groups["IP"].Captures)
                    if (IPAddress.TryParse(c.Value, out IPAddress? addr))
                        ips.Add(addr);

                // An interface with no parsable address is not returned.
                if (ips.Count > 0)
                    yield return new Tuple<string, IPAddress[]>(m.Groups["IFACE"].Value, ips.ToArray());
            }
        }

        /// <summary>
        /// Get android device SDK version number.
        /// </summary>
        public int GetSDK()
        {
            // The level is read only while no valid value is cached. A non-numeric value, 0 or a
            // negative value stores -1, so a later call asks the device again.
            if (_sdk < 0)
                return _sdk = int.TryParse(this.BuildProperties.Get("ro.build.version.sdk", false), out int sdk) && sdk > 0 ? sdk : -1;

            return _sdk;
        }

        /// <summary>
        /// Get extended device informations. 
        /// </summary>
        /// <returns>A class of extended device informations.</returns>
        public ExtDeviceInfo Info()
        {
            var info = new ExtDeviceInfo();

            var buildProperties = this.BuildProperties;
            // Refresh runs before any Get below, so the values come from the device's current
            // properties.
            buildProperties.Refresh();

            // The BusyBox and Su helpers are created here on first use, through their properties.
            info.BusyBoxExist = this.BusyBox.Exists;
            info.BusyBoxVersion = this.BusyBox.Version;
            info.BusyBoxTools = this.BusyBox.Tools();

            info.SUExist = this.Su.Exists;
            info.SUVersion = this.Su.Version;

            info.ADBSerial = _adb.ID;
            info.ADBSecure = buildProperties.Get("ro.adb.secure");
            info.ADBRoot = buildProperties.Get("service.adb.root");
            info.ADBTCPPort = buildProperties.Get("service.adb.tcp.port");
            info.ADBQEmuD = buildProperties.Get("ro.adb.qemud");

            info.BootHardware = buildProperties.Get("ro.boot.hardware");
            info.BootMode = buildProperties.Get("ro.boot.mode");
            info.BootSerialNo = buildProperties.Get("ro.boot.serialno");

            info.BuildCharacteristics = buildProperties.Get("ro.build.characteristics");
            info.BuildPDA = buildProperties.Get("ro.build.PDA");
            info.BuildDate = buildProperties.Get("ro.build.date");
            info.BuildHost = buildProperties.Get("ro.build.host");
            info.BuildDescription = buildProperties.Get("ro.build.description");
            info.BuildDisplayID = buildProperties.Get("ro.build.display.id");
            info.BuildFingerprint = buildProperties.Get("ro.build.fingerprint");
            info.BuildHiddenVer = buildProperties.Get("ro.build.hidden_ver");
            info.BuildID = buildProperties.Get("ro.build.id");
            info.BuildProduct = buildProperties.Get("ro.build.product");
            // Falls back to a second property name when ro.build.product is missing or empty.
            if (string.IsNullOrEmpty(info.BuildProduct))
            {
                info.BuildProduct = buildProperties.Get("ro.build.product.device");
            }
            info.BuildSeLinux = buildProperties.Get("ro.build.selinux");
            info.BuildTags = buildProperties.Get("ro.build.tags");
            info.BuildType = buildProperties.Get("ro.build.type");
            info.BuildUser = buildProperties.Get("ro.build.user");
            info.BuildVersion = buildProperties.Get("ro.build.version");
            info.BuildVersionCodename = buildProperties.Get("ro.build.version.codename");
            info.BuildVersionIncremental = buildProperties.Get("ro.build.version.incremental");
            info.BuildVersionRelease = buildProperties.Get("ro.build.version.release");
            info.BuildVersionSDK = buildProperties.Get("ro.build.version.sdk");

            info.ProductName = buildProperties.Get("ro.product.name");
            info.ProductModel = buildProperties.Get("ro.product.model");
            info.ProductManufacturer = buildProperties.Get("ro.product.manufacturer");
            info.ProductDevice = buildProperties.Get("ro.product.device");
            info.ProductBoard = buildProperties.Get("ro.product.board");
            info.ProductBrand = buildProperties.Get("ro.product.brand");

            info.ProductCpuAbi = buildProperties.Get("ro.product.cpu.abi");
            info.ProductCpuAbi2 = buildProperties.Get("ro.product.cpu.abi2");

            return info;
        }

        /// <summary>
        /// Write kernel messages to file.
        /// </summary>
        /// <param name="remoteFilePath">the location of the file.</param>
        public bool Kmsg(string remoteFilePath)
        {
            // A null or empty path throws before any file check runs.
            if (string.IsNullOrEmpty(remoteFilePath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(remoteFilePath), typeof(string));

            // /proc/kmsg is preferred and /proc/last_kmsg is used only when the first does not
            // exist; both destinations are quoted as in Dmesg. If neither file exists, the method
            // returns false without running cat.
            if (this.IO.FileInfo("/proc/kmsg").Exists)
                return _adb.ShellCmdHRes($"cat /proc/kmsg > {UPath.AdjustFile(remoteFilePath, UPath.Caller.File)}") == 0;
            else if (this.IO.FileInfo("/proc/last_kmsg").Exists)
                return _adb.ShellCmdHRes($"cat /proc/last_kmsg > {UPath.AdjustFile(remoteFilePath, UPath.Caller.File)}") == 0;

            return false;
        }

        /// <summary>
        /// Get uptime.
        /// </summary>
        public IUptime? Uptime()
        {

            // The slots hold up days, up time, idle days, idle time, sleep days, sleep time, users
            // and load. An empty slot means the value has not been found yet.
            string[] values = new[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };

            // Reversing the lines and removing empty ones makes lines[0] the last non-empty line
            // of the output, which is the line parsed below.
            var lines = _adb.ShellCmd("uptime").Reverse().ToList();
            lines.RemoveAll(t => string.IsNullOrEmpty(t));

            // An error text such as "not found" or "permission denied" skips parsing and leaves
            // every slot empty.
            if (lines.Any() &&
                !Regex.IsMatch(lines[0], @"(permission\s{1,}denied|operation\s{1,}not\s{1,}permitted|not\s{1,}found|no\s{1,}such\s{1,}file\s{1,}or\s{1,}directory|no\s{1,}process\s{1,}found)", RegexOptions.IgnoreCase))
            {
                // Example: "up time: 2 days, 03:04:05, idle time: 1 days, 01:00:00, sleep time:
                // 00:10:00" gives UP_D "2", UP_T "03:04:05", IDLE_D "1", IDLE_T "01:00:00",
                // SLEEP_T "00:10:00", and empty SLEEP_D, USERS and LOAD. A line that does not
                // match leaves every group empty.
                var m = Regex.Match(lines[0], @"^.*?up(\s{1,}time:)?(\s{1,}(?<UP_D>[0-9]{1,})\s{1,}days,)?\s{1,}(?<UP_T>[0-9:\.]{1,13}(\s{1,}min)?)(,\s{1,}idle\s{1,}time:(\s{1,}(?<IDLE_D>[0-9]{1,})\s{1,}days,)?\s{1,}(?<IDLE_T>[0-9:\.]{4,13}))?(,\s{1,}sleep\s{1,}time:(\s{1,}(?<SLEEP_D>[0-9]{1,})\s{1,}days,)?\s{1,}(?<SLEEP_T>[0-9:\.]{4,13}))?(,\s{1,}(?<USERS>[0-9]{1,})\s{1,}users)?(,\s{1,}load\s{1,}average:\s{1,}(?<LOAD>.*?))?$");
                values[0] = m.Groups["UP_D"].Value;
                values[1] = m.Groups["UP_T"].Value;
                values[2] = m.Groups["IDLE_D"].Value;
                values[3] = m.Groups["IDLE_T"].Value;
                values[4] = m.Groups["SLEEP_D"].Value;
                values[5] = m.Groups["SLEEP_T"].Value;
                values[6] = m.Groups["USERS"].Value;
                values[7] = m.Groups["LOAD"].Value;
            }
            // BusyBox's uptime runs whenever BusyBox exists, but its values fill only the slots
            // the first parse left empty, so values from the plain shell win.
            if (this.BusyBox.Exists)
            {
                lines = this.BusyBox.ShellCmd("uptime").Reverse().ToList();
                lines.RemoveAll(t => string.IsNullOrEmpty(t));

                if (lines.Any() &&
                !Regex.IsMatch(lines[0], @"(permission\s{1,}denied|operation\s{1,}not\s{1,}permitted|not\s{1,}found|no\s{1,}such\s{1,}file\s{1,}or\s{1,}directory|no\s{1,}process\s{1,}found)", RegexOptions.IgnoreCase))
                {
                    var m = Regex.Match(lines[0], @"^.*?up(\s{1,}time:)?(\s{1,}(?<UP_D>[0-9]{1,})\s{1,}days,)?\s{1,}(?<UP_T>[0-9:\.]{1,13}(\s{1,}min)?)(,\s{1,}idle\s{1,}time:(\s{1,}(?<IDLE_D>[0-9]{1,})\s{1,}days,)?\s{1,}(?<IDLE_T>[0-9:\.]{4,13}))?(,\s{1,}sleep\s{1,}time:(\s{1,}(?<SLEEP_D>[0-9]{1,})\s{1,}days,)?\s{1,}(?<SLEEP_T>[0-9:\.]{4,13}))?(,\s{1,}(?<USERS>[0-9]{1,})\s{1,}users)?(,\s{1,}load\s{1,}average:\s{1,}(?<LOAD>.*?))?$");
                    values[0] = string.IsNullOrEmpty(values[0]) ? m.Groups["UP_D"].Value : values[0];
                    values[1] = string.IsNullOrEmpty(values[1]) ? m.Groups["UP_T"].Value : values[1];
                    values[2] = string.IsNullOrEmpty(values[2]) ? m.Groups["IDLE_D"].Value : values[2];
                    values[3] = string.IsNullOrEmpty(values[3]) ? m.Groups["IDLE_T"].Value : values[3];
                    values[4] = string.IsNullOrEmpty(values[4]) ? m.Groups["SLEEP_D"].Value : values[4];
                    values[5] = string.IsNullOrEmpty(values[5]) ? m.Groups["SLEEP_T"].Value : values[5];
                    values[6] = string.IsNullOrEmpty(values[6]) ? m.Groups["USERS"].Value : values[6];
                    values[7] = string.IsNullOrEmpty(values[7]) ? m.Groups["LOAD"].Value : values[7];
                }
            }

            // A missing or non-numeric count becomes -1. In the example above, sleepDays and users
            // become -1.
            if (!int.TryParse(values[0], out int upDays))
                upDays = -1;

            if (!int.TryParse(values[2], out int idleDays))
                idleDays = -1;

            if (!int.TryParse(values[4], out int sleepDays))
                sleepDays = -1;

            if (!int.TryParse(values[6], out int users))
                users = -1;

            // The up time is the one required value; without it the result is null. For the
            // example, the result is Uptime(2, "03:04:05", 1, "01:00:00", -1, "00:10:00", -1, "").
            if (!string.IsNullOrEmpty(values[1]))
                return new Uptime(upDays, values[1], idleDays, values[3], sleepDays, values[5], users, values[7]);

            return null;
        }

    }
}
