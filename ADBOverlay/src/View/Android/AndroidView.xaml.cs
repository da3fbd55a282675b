/*
 * Hosts the Android explorer view. The constructor sets the ADB and fastboot binary paths, checks
 * the binaries and redeploys them if needed, and starts ADB and the device monitors on a
 * background task while the UI thread builds a MultiExplorerModel. The explorer gets window
 * callbacks for delete, edit, properties and tar actions, plus remote desktop and shell
 * integrations. Copy handlers keyed "android" and "local" each refresh the tree and list views
 * when their window completes. Commands open per-device tool windows after the selected device is
 * validated. Dispose tears down the explorer, the tray notifier and the ADB, socket and fastboot
 * layers.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.Fastboot;
using AndroidCtrl.SdkUpdate;
using AndroidCtrl.Tools;
using AndroidCtrlUI.Explorer;
using AndroidCtrlUI.Explorer.Actions.Models;
using AndroidCtrlUI.Explorer.Models;
using AndroidCtrlUI.RemoteDesktop;
using AndroidCtrlUI.Shell;
using AndroidCtrlUI.Tools;
using Microsoft.Win32;
using ADBOverlay.Internal;
using ADBOverlay.View.Android.Actions;
using SharedUI.Explorer;
using SharedUI.SoldeVik;
using ADB = AndroidCtrl.ADB.Binary.ADB;
using Helper = ADBOverlay.Internal.Helper;

namespace ADBOverlay.View.Android
{
    /// <summary>
    /// Logique d'interaction pour AndroidView.xaml
    /// </summary>
    public partial class AndroidView : ContentControl, IDisposable
    {
        //------------------------------------------------------
        //
        //  Constructors
        //
        //------------------------------------------------------

        public AndroidView(MainModel mainModel)
        {
            MainModel = mainModel;
            // Captured before any startup work runs, so Dispose hands ADB.Destroy the state from
            // before this view existed, not the state after the background task ran.
            _wasStarted = ADB.IsStarted;

            InitializeComponent();

            // The background task is not awaited, so the constructor carries on building Explorer
            // and the commands before ADB is started. Exceptions thrown in this task are not
            // observed here.
            _ = Task.Factory.StartNew(() =>
              {
                  // Check and install ADB binaries if needed
                  ADB.PATH_BINARY =
                      Path.Combine(Helper.BasePath, "platform-tools", "adb.exe");
                  // Both paths are set before any integrity check or Start call in this task.
                  Fastboot.PATH_BINARY =
                      Path.Combine(Helper.BasePath, "platform-tools", "fastboot.exe");

                  if (!ADB.IntegrityCheck())
                  {
                      Deploy.ADB();
                      Deploy.Fastboot();

                      // A second failed check only shows a warning, and the task carries on to the
                      // version check.
                      if (!ADB.IntegrityCheck())
                      {
                          MessageBox.Show(Helper.GetString("warning_deploy_failed"),
                              Helper.GetString("warning"),
                              MessageBoxButton.OK, MessageBoxImage.Warning);
                      }
                  }

                  // A version mismatch shows a warning and skips ADB.Start. If ADB was not already
                  // running, the binary monitor below is then skipped too, because it requires
                  // ADB.IsStarted.
                  if (!ADB.IntegrityVersionCheck())
                  {
                      MessageBox.Show(Helper.GetString("warning_adb_version"),
                          Helper.GetString("warning"),
                          MessageBoxButton.OK, MessageBoxImage.Warning);
                  }
                  else if (!ADB.IsStarted)
                  {
                      ADB.Start();
                  }

                  if (ADB.IsStarted && !ADB.Monitor.IsStarted)
                  {
                      ADB.Monitor.Start();
                  }

                  // The socket-based monitor is started whether or not the binary ADB started.
                  if (!global::AndroidCtrl.ADB.Sockets.ADB.Monitor.IsStarted)
                  {
                      global::AndroidCtrl.ADB.Sockets.ADB.Monitor.Start();
                  }

                  if (!Fastboot.Monitor.IsStarted)
                  {
                      Fastboot.Monitor.Start();
                  }

                  // Runs last, after deployment and every start attempt have been made.
                  MainModel.SdkUpdater.CheckLocalFeature();
              });

            // Each Window* delegate receives the calling view and opens a non-modal window. The
            // window's completion callback refreshes only what the action changed, and only when
            // the view is an Explorer.
            Explorer = new MultiExplorerModel(true, true, true)
            {
                WindowDelete = (view, device, toDelete, scanMedia, refreshPath) =>
                {
                    // On completion the tree is always refreshed at refreshPath. The list is
                    // refreshed only if the view is still showing that path.
                    new Actions.DeleteWindow(device, toDelete, scanMedia, (s, e) =>
                    {
                        if (view is Explorer p)
                        {
                            p.TreeView.Refresh(refreshPath);

                            if (p.CurrentPath == refreshPath)
                            {
                                p.ListView.Refresh();
                            }
                        }
                    }).Show();
                },
                WindowEdit = (view, fileInfo, openAs) =>
                {
                    new Actions.EditWindow(fileInfo, openAs, null).Show();
                },
                WindowProperties = (view, item, refreshPath) =>
                {
                    new Actions.PropertiesWindow(item, (s, e) =>
                    {
                        // The list is refreshed only when the dialog saved and the view still
                        // shows refreshPath, so a cancelled dialog leaves the views untouched.
                        if (s is Properties p && p.IsSaved)
                        {
                            if (view is Explorer v && v.CurrentPath == refreshPath)
                            {
                                v.ListView.Refresh();
                            }
                        }
                    }).Show();
                },
                WindowTar = (view, device, tarList, mode, scanMedia, refreshPath) =>
                {
                    // Unlike delete, tar refreshes only the list, not the tree, and only while the
                    // view is still on refreshPath.
                    new Actions.TarWindow(device, tarList, mode, scanMedia, (s, e) =>
                    {
                        if (view is Explorer p)
                        {
                            if (p.CurrentPath == refreshPath)
                            {
                                p.ListView.Refresh();
                            }
                        }
                    }).Show();
                }
            };

            // Turning an integration on and supplying its window delegate go together; the shell
            // integration below follows the same pattern.
            Explorer.Integrations.RemoteDesktop = true;
            Explorer.Integrations.RemoteDesktopWindow = (device) =>
            {
                new Actions.RemoteDesktopWindow(device).Show();
            };

            Explorer.Integrations.Shell = true;
            Explorer.Integrations.ShellWindow = (device) =>
            {
                new Actions.ShellWindow(device).Show();
            };

            // Handles drops whose source id is a DeviceInfo.
            Explorer.RegisterCopyHandler("android", typeof(DeviceInfo),
                (view, id, sender, receiver, dest, dropList, moveElements) =>
                {
                    if (view is Explorer v)
                    {
                        if (id is DeviceInfo p)
                        {
                            // The location at drop time. The callbacks compare against it because
                            // the user may navigate away while the copy window is open.
                            string oldLoc =
                                v.CurrentPath;

                            // different device
                            if (p.Serial != null &&
                                v.Device?.Serial != null && p.Serial != v.Device.Serial)
                            {
                                // When both serials are known and differ, the two-device overload
                                // is used and the same-folder check below is skipped.
                                new Actions.CopyWindow(
                                    p, sender, v.Device, receiver, dest, dropList, moveElements, v.UseMediaScanner,
                                    (s, e) =>
                                    {
                                        v.TreeView.Refresh(dest);
                                        if (v.CurrentPath == oldLoc)
                                        {
                                            v.TreeView.Refresh(oldLoc);
                                            v.ListView.Refresh();
                                        }
                                        else if (v.CurrentPath == dest)
                                        {
                                            v.ListView.Refresh();
                                        }
                                    }).Show();
                                return;
                            }

                            // Cancels a drop back into its own folder. With dest
                            // "/sdcard/Download/", the item "/sdcard/Download/a.txt" splits to a
                            // last part of "a.txt", and dest+"a.txt" matches it. The item
                            // "/sdcard/Download/dir/" has "" as its last part and "dir" before it,
                            // so dest+"dir/" matches and the copy is cancelled.
                            for (int i = 0; i < dropList.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(dropList[i]))
                                {
                                    var fn = dropList[i].Split('/');
                                    if (dropList[i] == dest + fn[fn.Length - 1] ||
                                        dropList[i] == dest + fn[fn.Length - 2] + '/')
                                    {
                                        return;
                                    }
                                }
                            }
                            // Same device, or one of the serials is unknown: the single-device
                            // overload is used.
                            new Actions.CopyWindow(p, sender, receiver, dest, dropList, moveElements,
                                v.UseMediaScanner, (s, e) =>
                                {
                                    v.TreeView.Refresh(dest);
                                    // If the user is still at the source folder, that folder's
                                    // tree node and the list are refreshed. If the user has moved
                                    // to dest, only the list is refreshed.
                                    if (v.CurrentPath == oldLoc)
                                    {
                                        v.TreeView.Refresh(oldLoc);
                                        v.ListView.Refresh();
                                    }
                                    else if (v.CurrentPath == dest)
                                    {
                                        v.ListView.Refresh();
                                    }
                                }).Show();
                        }
                    }
                });

            // Drops keyed "local" carry a string id. They copy to the view's own device, then
            // refresh the tree at dest, and the list only if the view is showing dest.
            Explorer.RegisterCopyHandler("local", typeof(string),
                (view, id, sender, receiver, dest, dropList, moveElements) =>
                {
                    if (view is Explorer v)
                    {
                        new Actions.CopyWindow(v.Device, sender, receiver, dest, dropList, moveElements,
                            v.UseMediaScanner, (s, e) =>
                            {
                                v.TreeView.Refresh(dest);
                                if (v.CurrentPath == dest)
                                {
                                    v.ListView.Refresh();
                                }
                            }).Show();
                    }
                });

            // Set last, so bindings see Explorer already fully configured.
            DataContext = this;
        }

        //------------------------------------------------------
        //
        //  Public Properties
        //
        //------------------------------------------------------

        public MultiExplorerModel Explorer
        {
            get;
            private set;
        }

        public MainModel MainModel
        {
            get;
            private set;
        }

        //------------------------------------------------------
        //
        //  Public Commands
        //
        //------------------------------------------------------

        public ICommand IManageTool => _iManageTool ?? (_iManageTool =
                   new UICommand<string>(
                   p =>
                   {
                       // CheckADBDevice still rejects a null, fastboot-mode or offline device with
                       // an error box. A key that matches no tool opens nothing.
                       if (!string.IsNullOrEmpty(p) && CheckADBDevice(Explorer?.SelectedDevice?.Device))
                       {
                           if (p == "tool.apkinstaller")
                           {
                               new Tools.Windows.ApkInstallerWindow(Explorer.SelectedDevice.Device).Show();
                           }
                           else if (p == "tool.apkmanager")
                           {
                               new Tools.Windows.ApkManagerWindow(Explorer.SelectedDevice.Device).Show();
                           }
                           else if (p == "tool.batterymonitor")
                           {
                               new Tools.Windows.BatteryMonitorWindow(Explorer.SelectedDevice.Device).Show();
                           }
                           else if (p == "tool.contact")
                           {
                               new Tools.Windows.ContactsWindow(Explorer.SelectedDevice.Device).Show();
                           }
                           else if (p == "tool.sideload")
                           {
                               new Tools.Windows.SideloadWindow(Explorer.SelectedDevice.Device).Show();
                           }
                       }
                   },
                    p => Explorer?.SelectedDevice?.Device?.State == DeviceState.Device));

        /// <summary>
        /// Uses the same checks as IManageTool, but this command is enabled only in
        /// DeviceState.Sideload. The "tool.sideload" key above is reachable only in
        /// DeviceState.Device.
        /// </summary>
        public ICommand IManageSideload => _iManageSideload ?? (_iManageSideload = new UICommand(
                   p =>
                   {
                       if (CheckADBDevice(Explorer?.SelectedDevice?.Device))
                       {
                           new Tools.Windows.SideloadWindow(Explorer.SelectedDevice.Device).Show();
                       }
                   },
                    p => Explorer?.SelectedDevice?.Device?.State == DeviceState.Sideload));

        //------------------------------------------------------
        //
        //  Private Methods
        //
        //------------------------------------------------------

        private static bool CheckADBDevice(IDeviceInfo device)
        {
            // A fastboot-mode device gets the same message as a missing one, and an offline device
            // gets its own message. Returns true only when neither applies.
            if (device == null || device.Mode == DeviceMode.Fastboot)
            {
                MessageBox.Show(Helper.GetString("error_device_offline_no_adb"),
                       Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            if (device.State == DeviceState.Offline)
            {
                MessageBox.Show(Helper.GetString("error_device_offline"),
                       Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        //------------------------------------------------------
        //
        //  IDispose
        //
        //------------------------------------------------------

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool dispose)
        {
            // _disposed is set before teardown, so a second call does nothing, even if an earlier
            // call threw partway through.
            if (!_disposed && dispose)
            {
                _disposed = true;
                Explorer?.Dispose();

                if (TrayNotify.IsActive)
                    TrayNotify.Instance.Dispose();

                // ADB gets the state recorded at construction. The socket layer and fastboot (with
                // false) are destroyed without any condition.
                ADB.Destroy(_wasStarted);
                global::AndroidCtrl.ADB.Sockets.ADB.Destroy();
                Fastboot.Destroy(false);
            }
        }

        //------------------------------------------------------
        //
        //  Private Fields
        //
        //------------------------------------------------------

        private bool _disposed;

        /// <summary>
        /// Backing fields for the commands. Each command is built on its first property read and
        /// reused afterwards.
        /// </summary>
        private ICommand _iManageTool;
        private ICommand _iManageSideload;

        /// <summary>
        /// The initializer value is always replaced by the constructor's capture of ADB.IsStarted.
        /// </summary>
        private readonly bool _wasStarted = true;
    }
}
