using AndroidCtrl.Internal;
using ProcessModels = AndroidCtrl.ProcessModels.General;
using SharedUI.SoldeVik;
using System;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;

namespace ADBOverlay.View.About
{
    public partial class AboutView : ContentControl
    {
        // Current Release number as YYYY (e.g. 2014, ...)
        private const int REL = 2019;

        // Link to Website
        private const string WWW = @"http://project-home.example";

        // PayPal PPB id
        private const string PPB = "YOUR_PAYPAL_BUTTON_ID";

        // Support: A-H forum id
        private const string A_H = "910316";

        // Support: XDA forum id
        private const string XDA = "3921133";

        public AboutView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// When the current year equals REL, the text shows only REL. In any later year it becomes
        /// a range of REL, a dash and the current year, so the text never needs a yearly edit. Only
        /// the single-year branch formats with the invariant culture.
        /// </summary>
        public string? Copyright { get; } = $"© {(DateTime.Now.Year == REL ? REL.ToString(System.Globalization.CultureInfo.InvariantCulture) : REL + "-" + DateTime.Now.Year)} eltanex";

        public string? Product { get; } = Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Read from the executing assembly, so this is this program's version and not the version
        /// of the referenced libraries.
        /// </summary>
        public string? Version { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        private ICommand? _iOpenLink;
        public ICommand IOpenLink
        {
            get
            {
                // The command is built on first access and cached in _iOpenLink, so every binding
                // shares one instance. A parameter that matches no case opens nothing, because the
                // switch has no default branch.
                return this._iOpenLink ??= new UICommand<string>((string p) =>
                {
                    switch (p)
                    {
                        case "donate":
                            {
                                ProcessModels.OpenInBrowser($"https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id={PPB}");
                            }
                            break;
                        // The two home links build their address from WWW, and the forum keys
                        // splice in A_H or XDA. The two library thread links are fixed.
                        case "androidctrlui.home":
                            {
                                ProcessModels.OpenInBrowser($"{WWW}/androidctrlui-dll");
                            }
                            break;
                        case "androidctrlui.xda":
                            {
                                ProcessModels.OpenInBrowser($"http://forum.xda-developers.com/showthread.php?t=2882073");
                            }
                            break;
                        case "androidctrl.xda":
                            {
                                ProcessModels.OpenInBrowser($"http://forum.xda-developers.com/showthread.php?t=2772502");
                            }
                            break;
                        case "androidctrl.home":
                            {
                                ProcessModels.OpenInBrowser($"{WWW}/androidctrl-dll");
                            }
                            break;
                        case "forum.a-h":
                            {
                                ProcessModels.OpenInBrowser($"http://www.android-hilfe.de/?threads/{A_H}");
                            }
                            break;
                        case "forum.xda":
                            {
                                ProcessModels.OpenInBrowser($"http://forum.xda-developers.com/showthread.php?t={XDA}");
                            }
                            break;
                    }
                });
            }
        }
    }
}
