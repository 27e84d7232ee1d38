using PrivacyCore.Helper;
using PrivacyCore.Managers;
using PrivacyCore.Models.Enum;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PrivacyCore
{
    /// <summary>
    /// The core every part shares. The product set by InitializeProduct gives every name, path and
    /// registry key below.
    /// </summary>
    public class PrivacyCore
    {
        private static readonly Lazy<PrivacyCore> instance = new Lazy<PrivacyCore>(() => new PrivacyCore());

        public static PrivacyCore Instance => instance.Value;

        public Products Product { get; private set; }

        public LogHelper LogHelper { get; } = new LogHelper();
        public RegistryHelper RegistryHelper { get; } = new RegistryHelper();
        public ConfigHelper ConfigHelper { get; } = new ConfigHelper();
        public CommonHelper CommonHelper { get; } = new CommonHelper();
        public GAHelper GAHelper { get; } = new GAHelper();
        public APIHelper APIHelper { get; } = new APIHelper();
        public WhitelistHelper WhitelistHelper { get; } = new WhitelistHelper();
        public BrowserHelper BrowserHelper { get; } = new BrowserHelper();
        public TrackingHelper TrackingHelper { get; } = new TrackingHelper();
        public InterceptHelper InterceptHelper { get; } = new InterceptHelper();
        public ProcessFileNameFinder ProcessFileNameFinder { get; } = new ProcessFileNameFinder();

        private PrivacyCore()
        {
        }

        public void InitializeProduct(Products product)
        {
            Product = product;
            LogHelper.Configure(GetErrorLogLocation());
        }

        /// <summary>
        /// The one setting that every address contacted comes from; empty means nothing is
        /// contacted.
        /// </summary>
        public string GetServerUrl() => Environment.GetEnvironmentVariable("PRIVACYCORE_SERVER_URL").String().TrimEnd('/');

        public string GetAppName() => Product.ToString();

        public string GetProductName() => GetAppName();

        public string GetAppFolderName() => GetAppName();

        public string GetShortcutAppName() => GetAppName();

        public string GetMainApplicationName() => GetAppName() + ".exe";

        public string GetNetFilterAppName() => GetAppName() + "PrivacyFilter";

        public string GetFileNameForSystemStart() => GetAppName() + "Start";

        public string GetEventWaitForNFClose() => GetAppName() + "NetFilterClose";

        public string GetFilterPath() => RegistryHelper.GetHKLMKeyValue(GetAppName() + "Filter").String();

        public string GetLocalAppProductFolderPath() => CommonHelper.GetLocalAppDataPath() + "\\" + GetAppName();

        public string GetDBPath() => GetLocalAppProductFolderPath() + "\\" + GetAppName() + ".sdf";

        public string GetErrorLogLocation() => GetLocalAppProductFolderPath() + "\\Logs";

        public string GetDefaultCookieWhitelistPath() => GetLocalAppProductFolderPath() + "\\DefaultWhitelist.txt";

        /// <summary>
        /// Licence types, lower-case as the registry's LicenseType is compared, under which the
        /// browser helper may act.
        /// </summary>
        public IEnumerable<string> GetAllowedLicense() =>
            new[] { License.FreeActive, License.FreeActiveValid, License.PlusActive, License.EliteActive }
                .Select(l => l.ToString().ToLower()).Concat(new[] { "freeunlimited" });

        /// <summary>
        /// Points taken off for one installed browser's cookie schedule (hours): none for hourly
        /// clearing, up to 6 when there is no schedule.
        /// </summary>
        public int GetCookieSchedulerScore(string interval)
        {
            switch (interval.String().Trim())
            {
                case "1": return 0;
                case "3": return 1;
                case "6": return 2;
                case "12": return 3;
                case "24": return 4;
                case "168": return 5;
                default: return 6;
            }
        }

        public List<Language> GetLanguages() => System.Enum.GetValues(typeof(Language)).Cast<Language>().ToList();

        /// <summary>
        /// The language an earlier install chose, or 0 when there is none.
        /// </summary>
        public int GetLanguageCode()
        {
            int.TryParse(RegistryHelper.GetHKLMKeyValue("InstallerLanguage").String(), out int code);
            return System.Enum.IsDefined(typeof(Language), code) ? code : 0;
        }

        /// <summary>
        /// The machine's UI language when the installer offers it, else English.
        /// </summary>
        public int CheckMachineLanguage()
        {
            int lcid = CultureInfo.InstalledUICulture.LCID;
            return System.Enum.IsDefined(typeof(Language), lcid) ? lcid : (int)Language.English;
        }

        /// <summary>
        /// The VC++ runtime is needed by the net filter, which every product but Mobile ships.
        /// </summary>
        public bool IsToInstallVCPlus() => Product != Products.Mobile;

        /// <summary>
        /// Files below the folder when recursive, else the folders directly in it; 0 when it is
        /// missing.
        /// </summary>
        public int GetFolderTotalSize(string path, bool recursive)
        {
            if (!Directory.Exists(path))
                return 0;
            return recursive ? Directory.GetFiles(path, "*", SearchOption.AllDirectories).Length : Directory.GetDirectories(path).Length;
        }
    }
}
