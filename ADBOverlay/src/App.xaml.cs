using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;

using FtpCtrl.Config;
using FtpCtrl.Contracts;
using FtpCtrl.Tools;

using ADBOverlay.Internal;
using ADBOverlay.Tools;
using ADBOverlay.View.About;
using ADBOverlay.View.Android;
using ADBOverlay.View.FTP;
using ADBOverlay.View.Update;

using SharedUI.Base;
using SharedUI.Explorer;
using SharedUI.SoldeVik;

namespace ADBOverlay {
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App: Application {
    }
}
