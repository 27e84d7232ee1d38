/*
 * Detects installed browsers by checking whether fixed profile folders exist under roaming and
 * local app data, and reads the default browser from the user's http UserChoice ProgId. It also
 * finds Chrome's last used profile from its Local State JSON and opens addresses through the
 * shell. Failures are logged through PrivacyCore's logger rather than thrown.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// Finds the installed browsers from their profile folders.
    /// </summary>
    public class BrowserHelper
    {
        private static string LocalAppData => PrivacyCore.Instance.CommonHelper.GetLocalAppDataPath();

        private static string AppData => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        private static string ChromeUserData => LocalAppData + @"\Google\Chrome\User Data";

        /// <summary>
        /// Browsers whose profile folder exists; currentActive is the one Windows opens web links
        /// with, when it is one of them.
        /// </summary>
        public List<BrowserDetail> GetBrowsers(out Browsers? currentActive)
        {
            // The dictionary's order is the order of the returned list. The Edge path already
            // begins with a backslash, so it is appended directly, while the IE path needs "\\"
            // added.
            var folders = new Dictionary<Browsers, string>
            {
                { Browsers.GoogleChrome, ChromeUserData },
                { Browsers.MozillaFirefox, AppData + @"\Mozilla\Firefox" },
                { Browsers.Opera, AppData + @"\Opera Software\Opera Stable" },
                { Browsers.InternetExplorer, AppData + "\\" + Constants.CookieLocations.IECookiePath },
                { Browsers.MicrosoftEdge, LocalAppData + Constants.CookieLocations.EdgeCookiePath }
            };
            var browsers = new List<BrowserDetail>();
            foreach (var folder in folders)
            {
                // Only the folder is checked, so a leftover profile folder counts as installed.
                if (Directory.Exists(folder.Value))
                    browsers.Add(new BrowserDetail { Browser = folder.Key, ProfileFolder = folder.Value });
            }
            // currentActive is computed separately and may name a browser missing from the list,
            // or be null.
            currentActive = GetDefaultBrowser();
            return browsers;
        }

        private static Browsers? GetDefaultBrowser()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
            {
                // A missing UserChoice key gives an empty string, which matches no prefix and so
                // yields null.
                string progId = key?.GetValue("ProgId").LTString() ?? string.Empty;
                // The prefixes are compared case-sensitively; for example, a ProgId starting
                // "firefox" maps to MozillaFirefox, and any unmatched value gives null.
                return progId.StartsWith("chrome") ? Browsers.GoogleChrome : progId.StartsWith("firefox") ? Browsers.MozillaFirefox :
                       progId.StartsWith("opera") ? Browsers.Opera : progId.StartsWith("ie.") ? Browsers.InternetExplorer :
                       progId.StartsWith("appx") ? Browsers.MicrosoftEdge : (Browsers?)null;
            }
        }

        /// <summary>
        /// The profile Chrome used last, from its Local State file; "Default" when none is named.
        /// </summary>
        public string GetChromeLastUsedProfileName()
        {
            try
            {
                string localState = ChromeUserData + @"\Local State";
                if (File.Exists(localState))
                {
                    // The null-conditional steps give null when "profile" or "last_used" is
                    // absent; unreadable JSON throws and is logged, and both cases fall back to
                    // "Default".
                    string name = JObject.Parse(File.ReadAllText(localState))["profile"]?["last_used"]?.ToString();
                    if (!name.NullOrWhitespace())
                        return name;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
            }
            return "Default";
        }

        /// <summary>
        /// When Local State is missing or names no profile, this gives ...\Chrome\User
        /// Data\Default.
        /// </summary>
        public string GetChromeLastUsedProfilePath() => ChromeUserData + "\\" + GetChromeLastUsedProfileName();

        /// <summary>
        /// Opens the address in the user's default browser.
        /// </summary>
        public static void LaunchBrowserForSearch(string url)
        {
            try
            {
                // UseShellExecute lets Windows open the address with its registered handler
                // instead of treating it as a program path.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }
    }
}
