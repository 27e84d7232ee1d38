using Microsoft.Win32;
using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace AppUninstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Public members
        /// <summary>
        /// Texts of the installed language (Languages/&lt;Language&gt;.xaml).
        /// </summary>
        public static ResourceDictionary languageDictionary;
        /// <summary>
        /// HKCU\Software\&lt;AppName&gt;; null when the product never ran for this user.
        /// </summary>
        public static RegistryKey HKCU;
        /// <summary>
        /// HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall\&lt;AppName&gt;; Index deletes it.
        /// </summary>
        public static RegistryKey HKLM;
        /// <summary>
        /// Conversion pixel address (-pu); empty means no pixel is sent.
        /// </summary>
        public static string PixelUrl = string.Empty;
        /// <summary>
        /// Lower-case product name, as PrivacyAppHelper takes it in --an=.
        /// </summary>
        public static string _product;
        /// <summary>
        /// The uninstall log; dt and UpdateLog write it out.
        /// </summary>
        public static string message = string.Empty;
        public static DispatcherTimer dt;
        #endregion

        #region Private members
        private static readonly object logLock = new object();
        private static string logPath;
        #endregion

        /// <summary>
        /// Arguments, as the installer takes them (each optional): -p product (a Products name,
        /// any case; default EllaLio)   -pu pixel URL (none: no pixel is sent).
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Products product = Products.EllaLio;
            string[] args = e?.Args ?? new string[0];
            try
            {
                // Every switch takes the next argument as its value; others are skipped.
                for (int i = 0; i + 1 < args.Length; i++)
                {
                    string key = args[i].LTString();
                    string value = args[i + 1].Trim();
                    if (key == "-p")
                    {
                        string name = Enum.GetNames(typeof(Products)).FirstOrDefault(n => n.ToLower() == value.ToLower());
                        if (name != null)
                            product = (Products)Enum.Parse(typeof(Products), name);
                    }
                    else if (key == "-pu")
                        PixelUrl = value;
                    else
                        continue;
                    i++;
                }
            }
            catch (Exception ex)
            { UpdateMessageFromException(ex, "Application_Startup - arguments"); }

            try
            {
                PrivacyCore.PrivacyCore.Instance.InitializeProduct(product);
                _product = product.ToString().ToLower();
                string appName = PrivacyCore.PrivacyCore.Instance.GetAppName();

                // Both logs go to the temp folder: the local product folder is removed, and NLog
                // keeps its file open, which would stop that folder's delete.
                logPath = Path.Combine(Path.GetTempPath(), appName + "Uninstall.log");
                PrivacyCore.PrivacyCore.Instance.LogHelper.Configure(Path.Combine(Path.GetTempPath(), appName + "Uninstall"));
                message = "Uninstaller started: " + string.Join(" ", args) + Environment.NewLine + "Product: " + appName + message;

                HKCU = Registry.CurrentUser.OpenSubKey(RegistryHelper.HKCUPath);
                HKLM = Registry.LocalMachine.OpenSubKey(RegistryHelper.HKLMPath);

                SetLanguageDictionary(PrivacyCore.PrivacyCore.Instance.GetLanguageCode());
            }
            catch (Exception ex)
            {
                UpdateMessageFromException(ex, "Application_Startup");
            }
            finally
            {
                // Index reads the dictionary as it is made, so it is never left null.
                if (languageDictionary == null)
                    SetLanguageDictionary((int)Language.English);
            }

            dt = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            dt.Tick += (s, a) => UpdateLog();
            dt.Start();
        }

        /// <summary>
        /// Loads Languages/&lt;Language&gt;.xaml for the code; a code the enum lacks (0 when the
        /// installer stored none) gives English.
        /// </summary>
        public void SetLanguageDictionary(int languageCode)
        {
            try
            {
                Language language = Enum.IsDefined(typeof(Language), languageCode) ? (Language)languageCode : Language.English;
                languageDictionary = new ResourceDictionary()
                {
                    Source = new Uri("/AppUninstaller;component/Languages/" + language + ".xaml", UriKind.Relative)
                };
                Resources.MergedDictionaries.Clear();
                Resources.MergedDictionaries.Add(languageDictionary);
            }
            catch (Exception ex)
            { UpdateMessageFromException(ex, "SetLanguageDictionary"); }
        }

        /// <summary>
        /// Writes the whole log over the last copy, so each tick leaves it complete.
        /// </summary>
        public static void UpdateLog()
        {
            try
            {
                lock (logLock)
                {
                    if (!string.IsNullOrEmpty(logPath))
                        File.WriteAllText(logPath, message);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void UpdateMessageFromException(Exception ex, string functionName)
        {
            try
            {
                var exceptionMessage = new StringBuilder();
                exceptionMessage.Append(Environment.NewLine);
                exceptionMessage.Append("Date -:" + DateTime.Now.ToString());
                exceptionMessage.Append(Environment.NewLine);
                exceptionMessage.Append("Function Name -:" + functionName);
                exceptionMessage.Append(Environment.NewLine);
                exceptionMessage.Append("Exception -:" + ex?.Message);
                exceptionMessage.Append(Environment.NewLine);
                exceptionMessage.Append("Inner Exception -:" + Convert.ToString(ex?.InnerException?.Message));
                exceptionMessage.Append(Environment.NewLine);
                exceptionMessage.Append("Exception Stack Trace -:" + Convert.ToString(ex?.StackTrace));
                exceptionMessage.Append(Environment.NewLine);
                exceptionMessage.Append("--------------------------------------------------------------");
                lock (logLock)
                {
                    message = message + exceptionMessage.ToString();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Also reached by the cancel button's Shutdown(1), which does not write the log itself.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            dt?.Stop();
            message = message + Environment.NewLine + "Exit code: " + e.ApplicationExitCode;
            UpdateLog();
        }

        /// <summary>
        /// Handled is left unset, so WPF still ends the program after the log is written.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            UpdateMessageFromException(e.Exception, "Unhandled");
            UpdateLog();
        }
    }
}
