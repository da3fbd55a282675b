/*
 * Stands in for the outside AndroidCtrlUI library. The tray icon that tells about device events: the
 * multi-device explorer creates it on the first device that comes or goes and shows a balloon tip
 * for each; the host only disposes it. Must be used on the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AndroidCtrlUI.Tools
{
    public sealed class TrayNotify : IDisposable
    {
        private static TrayNotify _instance;
        private static readonly object syncInstance = new();

        private readonly NotifyIcon _icon;

        private TrayNotify()
        {
            Icon icon = null;
            if (!string.IsNullOrEmpty(Environment.ProcessPath))
            {
                try { icon = Icon.ExtractAssociatedIcon(Environment.ProcessPath); }
                catch (ArgumentException) { }
                catch (System.IO.IOException) { }
            }

            _icon = new NotifyIcon
            {
                Icon = icon ?? SystemIcons.Application,
                Text = "AndroidCtrlUI",
                Visible = true,
            };
        }

        /// <summary>
        /// Gets whether the tray icon has been created and not yet disposed.
        /// </summary>
        public static bool IsActive
        {
            get { lock (syncInstance) { return _instance != null; } }
        }

        /// <summary>
        /// Gets the tray icon, creating it on first use.
        /// </summary>
        public static TrayNotify Instance
        {
            get { lock (syncInstance) { return _instance ??= new TrayNotify(); } }
        }

        /// <summary>
        /// Shows a balloon tip with <paramref name="title"/> and <paramref name="text"/>.
        /// </summary>
        public void Notify(string title, string text)
        {
            _icon.BalloonTipTitle = title;
            _icon.BalloonTipText = text;
            _icon.BalloonTipIcon = ToolTipIcon.Info;
            _icon.ShowBalloonTip(3000);
        }

        public void Dispose()
        {
            lock (syncInstance)
            {
                if (ReferenceEquals(_instance, this))
                    _instance = null;
            }
            _icon.Visible = false;
            _icon.Dispose();
        }
    }
}
