/*
 * Stands in for the outside AndroidCtrlUI library. The device tools the host offers next to the
 * explorer: each switch shows its entry, each hook opens the host's window for the selected device.
 */
using SharedUI.Base;

namespace AndroidCtrlUI.Explorer
{
    public sealed class ExplorerIntegrations : INotify
    {
        private bool _remoteDesktop;
        private bool _shell;

        /// <summary>Gets or sets whether the remote desktop entry is offered.</summary>
        public bool RemoteDesktop
        {
            get => _remoteDesktop;
            set { if (_remoteDesktop != value) { _remoteDesktop = value; OnPropertyChanged(); } }
        }

        /// <summary>Gets or sets the hook that opens the host's remote desktop window.</summary>
        public RemoteDesktopWindow RemoteDesktopWindow { get; set; }

        /// <summary>Gets or sets whether the shell entry is offered.</summary>
        public bool Shell
        {
            get => _shell;
            set { if (_shell != value) { _shell = value; OnPropertyChanged(); } }
        }

        /// <summary>Gets or sets the hook that opens the host's shell window.</summary>
        public ShellWindow ShellWindow { get; set; }
    }
}
