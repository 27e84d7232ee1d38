using PrivacyCore;
using PrivacyCore.Managers;
using PrivacyCore.Models.Enum;
using PrivacyCore.Helper;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PrivacyNativeHelper
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string[] Args;
        public static Browsers? Browser;
        public static Products Product;
        /// <summary>
        /// Every id in a browser list must also appear in one product list, or GetProduct falls
        /// back to EllaLio for it.
        /// </summary>
        public List<string> ChromeExtensions = new List<string>()
        {
            "mpfenjafnlicmamjnpoohobgpmldkpoj", // EllaLio
            "dnnagoobacgijjdijgknpgafgnhgpoll", // EllaLio
            "ppdidpcihajhihmghhhkfnpklgdehold", // Avast
            "gncnfnokfcpgpflfikmgpncmleckjllf", // AVG
            "aobilcjebeekolghdlabdbonmogmdnem"  // Avast
        };
        public List<string> FirefoxExtensions = new List<string>()
        {
            "jid1-fdetncw8zr5f0q@jetpack", // EllaLio
            "antitrack@avast.com", // Avast
            "antitrack@avg.com" // AVG
        };
        public List<string> OperaExtensions = new List<string>()
        {
            "kaanppiafjbmnijobkjfhnheofocdpip", // EllaLio
            "hobcllbcilkbkljbglenajdgjcbogccc", // Avast
            "lfbjkcemhhlgkmijfibgpenbmggnffnh"  // AVG
        };
        public List<string> EllaLioExtensions = new List<string>()
        {
            "mpfenjafnlicmamjnpoohobgpmldkpoj",
            "dnnagoobacgijjdijgknpgafgnhgpoll",
            "jid1-fdetncw8zr5f0q@jetpack",
            "kaanppiafjbmnijobkjfhnheofocdpip"
        };
        public List<string> AvastExtensions = new List<string>()
        {
           "ppdidpcihajhihmghhhkfnpklgdehold",
            "antitrack@avast.com",
            "hobcllbcilkbkljbglenajdgjcbogccc",
            "aobilcjebeekolghdlabdbonmogmdnem"
        };
        public List<string> AVGExtensions = new List<string>()
        {
            "gncnfnokfcpgpflfikmgpncmleckjllf",
            "antitrack@avg.com",
            "lfbjkcemhhlgkmijfibgpenbmggnffnh"
        };

        /// <summary>
        /// Checks products in a fixed order and matches by substring, so an argument containing ids
        /// from two products resolves to the earlier one. No match, or any exception, yields
        /// EllaLio.
        /// </summary>
        Products GetProduct(string id)
        {
            try
            {
                return EllaLioExtensions.Any(a => id.LTString().Contains(a)) ? Products.EllaLio :
                       AvastExtensions.Any(a => id.LTString().Contains(a)) ? Products.Avast :
                       AVGExtensions.Any(a => id.LTString().Contains(a)) ? Products.AVG : Products.EllaLio;
            }
            catch (System.Exception) { return Products.EllaLio; }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Set before the argument scan so that with no arguments, or none matching,
                // EllaLio is still initialized below; Browser stays null then.
                Product = Products.EllaLio;
                if (e?.Args?.Any() == true)
                {
                    Args = e.Args;
                    // The first argument matching any browser list wins; Chrome ids are tried
                    // before Firefox, then Opera.
                    foreach (var a in Args)
                    {
                        if (ChromeExtensions.Any(c => a.LTString().Contains(c)))
                        {
                            Browser = Browsers.Chrome;
                            Product = GetProduct(a.String().ToLower().Trim());
                            break;
                        }

                        if (FirefoxExtensions.Any(f => a.LTString().Contains(f)))
                        {
                            Browser = Browsers.Firefox;
                            Product = GetProduct(a.String().ToLower().Trim());
                            break;
                        }

                        if (OperaExtensions.Any(o => a.LTString().Contains(o)))
                        {
                            Browser = Browsers.Opera;
                            Product = GetProduct(a.String().ToLower().Trim());
                            break;
                        }
                    }
                }

                // Runs whether or not a browser was recognised.
                PrivacyCore.PrivacyCore.Instance.InitializeProduct(Product);
            }
            catch (System.Exception ex) { PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex); }
        }

        /// <summary>
        /// Handled is left unset, so WPF still shuts the application down after the log entry.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) => PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Fatal(e.Exception);
    }
}
