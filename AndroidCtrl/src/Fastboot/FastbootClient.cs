using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AndroidCtrl.Internal;
using AndroidCtrl.ProcessModels;
using AndroidCtrl.Tools;

namespace AndroidCtrl.Fastboot
{
    /// <summary>
    /// It's able to communicate with a device in fastboot mode by running the fastboot binary
    /// (<c>fastboot -s SERIAL ...</c>).
    /// </summary>
    public sealed class FastbootClient : INotify, IFastbootClient
    {
        #region Fields

        private int _cmdTimeout = -1;
        private DeviceState _state;
        private OEM? _oem;
        private readonly object syncOEM = new object();

        #endregion Fields

        #region Constructor

        internal FastbootClient(string device, DeviceState state)
        {
            ID = device;
            _state = state;
        }

        #endregion Constructor

        #region Properties

        /// <summary>Gets or sets the default timeout of a command in milliseconds (-1 waits without end).</summary>
        public int CmdTimeout
        {
            get => _cmdTimeout;
            set { _cmdTimeout = value; OnPropertyChanged(); }
        }

        /// <summary>Gets the serial of the device.</summary>
        public string ID { get; }

        /// <summary>Gets the <c>fastboot oem</c> commands.</summary>
        public OEM OEM
        {
            get
            {
                lock (syncOEM) { return _oem ??= new OEM(this); }
            }
        }

        /// <summary>Gets the last known <see cref="DeviceState"/>, as the <see cref="Fastboot.Monitor"/> reports it.</summary>
        public DeviceState State
        {
            get => _state;
            internal set
            {
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>Boots a kernel (and ramdisk) without flashing it: <c>fastboot boot KERNEL [RAMDISK]</c>.</summary>
        public IEnumerable<string> Boot(string kernelPath, string? ramdiskPath = null)
        {
            if (string.IsNullOrEmpty(kernelPath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(kernelPath), typeof(string));

            return Exec("boot " + ToolBox.Quote(kernelPath, 2) + (string.IsNullOrEmpty(ramdiskPath) ? string.Empty : " " + ToolBox.Quote(ramdiskPath, 2)));
        }

        /// <summary>Continues the autoboot: <c>fastboot continue</c>.</summary>
        public IEnumerable<string> Continue() => Exec("continue");

        /// <summary>Erases a partition: <c>fastboot erase PARTITION</c>.</summary>
        public IEnumerable<string> Erase(string partition) => Exec("erase " + CheckPartition(partition));

        /// <summary>Execute a fastboot command.</summary>
        /// <param name="cmd">The cmd.</param>
        /// <param name="timeout">The timeout in milliseconds; 0 means <see cref="CmdTimeout"/>.</param>
        /// <returns>Returns the command output.</returns>
        public IEnumerable<string> Execute(string cmd, int timeout = 0) =>
            Execute(cmd, null, timeout);

        /// <summary>Execute a fastboot command.</summary>
        /// <param name="cmd">The cmd.</param>
        /// <param name="responseEventHandler">The <see cref="ProcessResponseEventHandler" /> delegate.</param>
        /// <param name="timeout">The timeout in milliseconds; 0 means <see cref="CmdTimeout"/>.</param>
        public IEnumerable<string> Execute(string cmd, ProcessResponseEventHandler? responseEventHandler, int timeout = 0)
        {
            if (string.IsNullOrEmpty(cmd))
                throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));

            return Exec(cmd, responseEventHandler, timeout);
        }

        /// <summary>Flashes a local image to a partition: <c>fastboot flash PARTITION FILE</c>.</summary>
        public IEnumerable<string> Flash(string partition, string localPath)
        {
            if (string.IsNullOrEmpty(localPath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));

            return Exec("flash " + CheckPartition(partition) + " " + ToolBox.Quote(localPath, 2));
        }

        /// <summary>Locks or unlocks the bootloader: <c>fastboot flashing lock|unlock|...</c>.</summary>
        public IEnumerable<string> Flashing(FlashingMode mode) =>
            Exec("flashing " + Regex.Replace(mode.GetName(), "(?<=[a-z])(?=[A-Z])", "_").ToLowerInvariant());

        /// <summary>Formats a partition: <c>fastboot format PARTITION</c>.</summary>
        public IEnumerable<string> Format(string partition) => Exec("format " + CheckPartition(partition));

        /// <summary>Reads a bootloader variable: <c>fastboot getvar VAR</c> (<c>all</c> for every variable).</summary>
        public IEnumerable<string> GetVar(string var)
        {
            if (string.IsNullOrEmpty(var))
                throw ExFactory.ArgumentNullOrEmpty(nameof(var), typeof(string));

            return Exec("getvar " + ToolBox.Quote(var, 2));
        }

        /// <summary>Reboots the device: <c>fastboot reboot</c> or <c>fastboot reboot-bootloader</c>.</summary>
        /// <returns><see langword="true"/> if fastboot answered and reported no failure.</returns>
        public bool Reboot(BootMode mode)
        {
            var res = Exec(mode == BootMode.Bootloader ? "reboot-bootloader" : "reboot").ToArray();
            return res.Length > 0 && !res.Any(l => l.Contains("FAILED", StringComparison.Ordinal));
        }

        /// <summary>Flashes an update zip: <c>fastboot update FILE</c>.</summary>
        public IEnumerable<string> Update(string localPath)
        {
            if (string.IsNullOrEmpty(localPath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));

            return Exec("update " + ToolBox.Quote(localPath, 2));
        }

        #endregion Methods

        #region Privates

        private static string CheckPartition(string partition) =>
            string.IsNullOrEmpty(partition) ? throw ExFactory.ArgumentNullOrEmpty(nameof(partition), typeof(string)) : ToolBox.Quote(partition, 2)!;

        private IEnumerable<string> Exec(string cmd, ProcessResponseEventHandler? responseEventHandler = null, int timeout = 0) =>
            General.ExecuteBGv2(Fastboot.PATH_BINARY, General.FormProcessArgs(ID, cmd), responseEventHandler!, timeout == 0 ? CmdTimeout : timeout);

        #endregion Privates
    }
}
