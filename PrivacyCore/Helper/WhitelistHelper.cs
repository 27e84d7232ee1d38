using System;
using System.IO;
using System.Linq;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// The user's cookie whitelist: a text file in the product folder, one entry a line, an entry
    /// being a domain, optionally followed by "|" and what the app keeps with it.
    /// </summary>
    public class WhitelistHelper
    {
        public string GetCookieWhitelistPath() => PrivacyCore.Instance.GetLocalAppProductFolderPath() + "\\CookieWhitelist.txt";

        public string[] GetCookieWhitelistFromFile() => ReadEntries(GetCookieWhitelistPath());

        public string[] GetDefaultCookieWhitelist() => ReadEntries(PrivacyCore.Instance.GetDefaultCookieWhitelistPath());

        /// <summary>
        /// Adds the domain as a plain entry unless an entry for it is there; islocked tells that
        /// the file could not be written.
        /// </summary>
        public void AddCookieWhitelistEntryWithoutTimestamp(string domain, out bool islocked)
        {
            var entries = GetCookieWhitelistFromFile();
            islocked = false;
            if (domain.NullOrWhitespace() || entries.Any(e => IsEntryOf(e, domain)))
                return;
            islocked = !Write(entries.Concat(new[] { domain.Trim() }).ToArray());
        }

        public void DeleteCookieWhitelistEntry(string domain, out bool islocked)
        {
            var entries = GetCookieWhitelistFromFile();
            islocked = !Write(entries.Where(e => !IsEntryOf(e, domain)).ToArray());
        }

        private static bool IsEntryOf(string entry, string domain) => entry.Split('|')[0].LTString() == domain.LTString();

        private bool Write(string[] entries)
        {
            try
            {
                string path = GetCookieWhitelistPath();
                Directory.CreateDirectory(Path.GetDirectoryName(path.Replace('\\', Path.DirectorySeparatorChar)));
                File.WriteAllLines(path, entries);
                return true;
            }
            catch (IOException ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
                return false;
            }
        }

        private static string[] ReadEntries(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllLines(path).Where(l => !l.NullOrWhitespace()).Select(l => l.Trim()).ToArray() : new string[0];
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return new string[0];
            }
        }
    }
}
