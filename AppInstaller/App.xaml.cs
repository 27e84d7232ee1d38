using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;

namespace AppInstaller
{
    /// <summary>
    /// The start of the setup wizard. The NSIS package runs it once it has unpacked the LAPD,
    /// INSTDIR, EULA and SWFT folders into a temp folder, and passes (each optional):
    ///   -p product (a Products name, e.g. EllaLio; default EllaLio)   -s source folder
    ///   -d destination folder   /S silent   -v app version label   -lv version being installed
    ///   -l language LCID (e.g. 1031)   -vpn true|false   -pu pixel URL   -prod true|false
    /// Startup fills the static fields below before Index.xaml is created, since Index's field
    /// initialisers and constructor read them.
    /// </summary>
    public partial class App : Application
    {
        #region Public Property
        public static string source = string.Empty;
        public static string destination = string.Empty;
        /// <summary>
        /// Product name as PrivacyCore gives it (e.g. "EllaLio"); _product is its lower-case form
        /// that the helper's "--an=" argument and the driver list take.
        /// </summary>
        public static string ProductName = Products.EllaLio.String();
        public static string _product = Products.EllaLio.String().ToLower();
        /// <summary>
        /// Folder of instErrorLog.txt: local app data's temp folder, where the installer process
        /// log is written too.
        /// </summary>
        public static string TempPath = string.Empty;
        public static string isProduction = "true";
        public static string appVersion = string.Empty;
        public static string LatestAppVersion = string.Empty;
        public static string isVPN = string.Empty;
        public static string PixelUrl = string.Empty;
        public static string arguments = string.Empty;
        public static bool IsInstallSilently = false;
        /// <summary>
        /// True when this run wrote the user's GUID, i.e. a first install for this user.
        /// </summary>
        public static bool GUIDCreated = false;
        public static DateTime currentDatetime = DateTime.Now;
        public static ResourceDictionary languageDictionary;
        public static Language LanguageName = Language.English;
        public static int LanguageCode = (int)Language.English;
        public static RegistryKey HKCU;
        public static RegistryKey HKLM;
        /// <summary>
        /// Install folder of an installed version (HKLM InstallLocation without its quotes).
        /// </summary>
        public static string InstallLocation = string.Empty;
        #endregion

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                string product = string.Empty, language = string.Empty;
                string[] args = e?.Args ?? new string[0];
                arguments = string.Join(" ", args);

                for (int i = 0; i < args.Length; i++)
                {
                    string key = args[i].Trim();
                    // "/S" is NSIS's silent switch and takes no value; every other switch takes
                    // the next argument as its value. Unknown arguments are skipped.
                    if (key.ToLower() == "/s")
                    {
                        IsInstallSilently = true;
                        continue;
                    }
                    string value = i + 1 < args.Length ? args[i + 1].Trim() : string.Empty;
                    switch (key.ToLower())
                    {
                        case "-p": product = value; break;
                        case "-s": source = value; break;
                        case "-d": destination = value; break;
                        case "-v": appVersion = value; break;
                        case "-lv": LatestAppVersion = value; break;
                        case "-l": language = value; break;
                        case "-vpn": isVPN = value.ToLower(); break;
                        case "-pu": PixelUrl = value; break;
                        case "-prod": isProduction = value.ToLower(); break;
                        default: continue;
                    }
                    i++;
                }

                // An unknown or missing product installs EllaLio.
                if (!Enum.TryParse(product, true, out Products _productEnum) || !Enum.IsDefined(typeof(Products), _productEnum))
                    _productEnum = Products.EllaLio;
                PrivacyCore.PrivacyCore.Instance.InitializeProduct(_productEnum);
                ProductName = PrivacyCore.PrivacyCore.Instance.GetAppName();
                _product = ProductName.ToLower();
                TempPath = PrivacyCore.PrivacyCore.Instance.CommonHelper.GetLocalAppDataPath() + @"\temp";

                try
                {
                    HKCU = Registry.CurrentUser.CreateSubKey(RegistryHelper.HKCUPath);
                }
                catch (Exception ex)
                {
                    Helper.Helper.WriteException(ex, "Application_Startup => HKCU", TempPath);
                }
                try
                {
                    // Created when missing, so a fresh install has a key for MakeRegistryEntries;
                    // without write access it is only opened (null when absent).
                    HKLM = Registry.LocalMachine.CreateSubKey(RegistryHelper.HKLMPath);
                }
                catch (Exception ex)
                {
                    Helper.Helper.WriteException(ex, "Application_Startup => HKLM", TempPath);
                    HKLM = Registry.LocalMachine.OpenSubKey(RegistryHelper.HKLMPath);
                }

                if (string.IsNullOrWhiteSpace(Convert.ToString(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("GUID"))))
                {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("GUID", PrivacyCore.PrivacyCore.Instance.CommonHelper.GetRandomString());
                    GUIDCreated = true;
                }

                // The -l language wins; otherwise the stored one, the machine's, then English.
                if (!int.TryParse(language, out int languageCode) || languageCode == 0)
                    languageCode = Helper.Helper.GetDefaultLanguageCode();
                SetLanguageDictionary(languageCode);
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "Application_Startup", TempPath);
            }
            finally
            {
                // Index reads the dictionary everywhere, so it is never left unset.
                if (languageDictionary == null)
                    SetLanguageDictionary((int)Language.English);
            }
        }

        /// <summary>
        /// True when HKLM holds an InstallLocation whose folder exists: the run is an upgrade.
        /// </summary>
        public bool CheckAppExists()
        {
            try
            {
                InstallLocation = Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation")).Replace("\"", "").Trim();
                return !string.IsNullOrWhiteSpace(InstallLocation) && Directory.Exists(InstallLocation);
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "CheckAppExists", TempPath);
                return false;
            }
        }

        /// <summary>
        /// Takes the current language dictionary out of the application resources.
        /// </summary>
        public void ResetLanguageDictionary()
        {
            try
            {
                if (languageDictionary != null)
                    Resources.MergedDictionaries.Remove(languageDictionary);
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "ResetLanguageDictionary", TempPath);
            }
        }

        /// <summary>
        /// Loads Languages/&lt;Language&gt;.xaml for an LCID (English when the Language enum does
        /// not list it) into App.languageDictionary and Helper.Dictionary.LanguageDictionary.
        /// </summary>
        public void SetLanguageDictionary(int languageCode)
        {
            try
            {
                LanguageName = Enum.IsDefined(typeof(Language), languageCode) ? (Language)languageCode : Language.English;
                LanguageCode = (int)LanguageName;
                languageDictionary = new ResourceDictionary() { Source = new Uri("/AppInstaller;component/Languages/" + LanguageName + ".xaml", UriKind.Relative) };
                Resources.MergedDictionaries.Add(languageDictionary);
                Helper.Dictionary.LanguageDictionary = languageDictionary;
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "SetLanguageDictionary", TempPath);
            }
        }
    }
}
