/*
 * Runs the SDK's cookie, Firefox-profile, privacy-score, net-filter, start-at-boot and licence
 * jobs in turn and prints each result. Main sets the product first, because every name, path and
 * registry key that MakeData and the jobs use is built from it. MakeData writes browser stores
 * only where their folders are missing, but it rewrites the filter script and the two HKLM values
 * on every run. Start-at-boot output is found by counting the cmd.exe log's lines before the jobs
 * run and printing only the lines added after.
 */
using PrivacyCore.Models.Enum;
using PrivacySDK.Helper;
using PrivacySDK.Lic;
using PrivacySDK.Models.Enum;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SdkExample
{
    /// <summary>
    /// Calls each PrivacySDK job once, as a host program would, and prints what it returns. Where
    /// the user's folders hold no browser data, a little is made first (a Chrome and a Firefox
    /// cookie store, Firefox's profiles.ini) and the product's install is recorded in the registry
    /// with a net filter that only logs its arguments. Run it with a scratch HOME (see README).
    /// </summary>
    public static class Program
    {
        private static readonly PrivacyCore.PrivacyCore Core = PrivacyCore.PrivacyCore.Instance;

        public static void Main()
        {
            // Must come before MakeData: GetAppName, GetNetFilterAppName and the log folder all
            // depend on the product set here.
            Core.InitializeProduct(Products.EllaLio);
            string install = MakeData();
            string cmdLog = Environment.GetEnvironmentVariable("CMD_LOG") ?? "/tmp/cmd.exe.log";
            // Lines left in the log by earlier runs are counted now, so that only this run's lines
            // are printed at the end; with no log the count is 0.
            int cmdLines = File.Exists(cmdLog) ? File.ReadAllLines(cmdLog).Length : 0;

            var cookies = new BrowserCookieHelper();
            var counts = cookies.GetCookieCount();
            Console.WriteLine($"Cookie counts: Chrome {counts.GoogleChrome}, Firefox {counts.MozillaFirefox}, Opera {counts.Opera}, IE {counts.InternetExplorer}, Edge {counts.MicrosoftEdge}, total {counts.TotalCookies}");
            Console.WriteLine("Firefox profile: " + new FirefoxHelper().ReadFirefoxProfile());
            // Only HTTP cookies are cleared, and only for Firefox; the count taken straight after
            // shows what the clear left in the same cookies.sqlite.
            Console.WriteLine("Firefox cookies cleared: " + cookies.ClearSelectedContent(new List<BrowserAttribute> { BrowserAttribute.HTTPCookies }, Browsers.Firefox, new { HTTPCookies = true }, true)
                              + ", left: " + cookies.GetMozillaFirefoxCookieCount());
            Console.WriteLine("Privacy score: " + new Generic(Core.Product).GetPrivacyScore(false, false));

            var process = new ProcessHelper();
            // StartFilter starts the script registered under the product's Filter value, and the
            // script writes its arguments to filter.log beside itself; that file is read back here
            // to show what the filter was given.
            Console.WriteLine("StartFilter: " + process.StartFilter() + ", filter was given: " + File.ReadAllText(Path.Combine(install, "NetFilter", "filter.log")).Trim());
            Console.WriteLine("StopFilter: " + process.StopFilter());
            // Turning start-at-boot on and then off each goes through cmd.exe, so each call adds
            // one line to the log printed below.
            process.ExecuteAppStartAtSystemBootSettingFunctionality(true);
            process.ExecuteAppStartAtSystemBootSettingFunctionality(false);
            // Skip drops the lines counted before the jobs ran; with no log file nothing is
            // printed.
            foreach (string line in File.Exists(cmdLog) ? File.ReadAllLines(cmdLog).Skip(cmdLines) : new string[0])
                Console.WriteLine("Start at boot ran: cmd.exe " + line);
            Console.WriteLine("Licence: " + LicenseHelper.GetLicense());
        }

        /// <summary>
        /// Makes the browser data that is missing and records the install; returns the install
        /// folder.
        /// </summary>
        private static string MakeData()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string chrome = Path.Combine(Core.CommonHelper.GetLocalAppDataPath(), "Google/Chrome/User Data/Default");
            // Only a missing profile folder is filled in, so existing data is left alone and a
            // second run inserts no rows again.
            if (!Directory.Exists(chrome))
            {
                // The counting code opens "cookies", the clearing code "Cookies": on Windows one file.
                Store(Path.Combine(chrome, "Cookies"), "CREATE TABLE cookies (host_key TEXT, name TEXT)", "INSERT INTO cookies VALUES ('.a.com', 'id'), ('.b.com', 'id')");
                // The target is a bare name, so the link resolves inside the same folder and both
                // spellings open one SQLite file.
                Link(chrome, "Cookies", "cookies");
            }
            string mozilla = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla");
            if (!Directory.Exists(Path.Combine(mozilla, "Firefox")))
            {
                Directory.CreateDirectory(Path.Combine(mozilla, "Firefox"));
                Link(mozilla, "Firefox", "firefox"); // the code spells it both ways
                // FirefoxHelper takes the profile from the Install section's Default, so that
                // value has to name the folder the cookie store is written to below.
                File.WriteAllText(Path.Combine(mozilla, "Firefox/profiles.ini"),
                    "[Install308046B0AF4A39CB]\nDefault=Profiles/demo.default-release\nLocked=1\n\n[Profile0]\nName=default-release\nIsRelative=1\nPath=Profiles/demo.default-release\n\n[General]\nStartWithLastProfile=1\nVersion=2\n");
                // Three rows against Chrome's two, so the two browsers' counts can be told apart
                // in the printed line.
                Store(Path.Combine(mozilla, "Firefox/Profiles/demo.default-release/cookies.sqlite"), "CREATE TABLE moz_cookies (baseDomain TEXT, name TEXT)",
                    "INSERT INTO moz_cookies VALUES ('a.org', 'id'), ('b.org', 'id'), ('c.org', 'id')");
            }
            // Placed under the user's home folder, so running with a scratch HOME keeps the
            // install inside that folder.
            string install = Path.Combine(home, "Program Files", Core.GetAppName());
            string filter = Path.Combine(install, "NetFilter", Core.GetNetFilterAppName() + ".exe");
            Directory.CreateDirectory(Path.GetDirectoryName(filter));
            // Rewritten on each run; the script overwrites filter.log with the arguments it was
            // started with.
            File.WriteAllText(filter, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/filter.log\"\n");
            // Made executable so it can be started as a program; WaitForExit makes sure chmod has
            // finished before StartFilter runs.
            Process.Start("chmod", "+x \"" + filter + "\"").WaitForExit();
            // Both values are stored wrapped in quotes, the same quoted form the installer tests
            // write and then strip on reading.
            Core.RegistryHelper.SaveHKLMKeyValue("InstallLocation", "\"" + install + "\"");
            Core.RegistryHelper.SaveHKLMKeyValue(Core.GetAppName() + "Filter", "\"" + filter + "\"");
            return install;
        }

        /// <summary>
        /// Opening the connection creates the SQLite file, and each statement then runs in the
        /// order given; it is only called for stores that do not exist yet.
        /// </summary>
        private static void Store(string path, params string[] sql)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                foreach (string statement in sql)
                    new SQLiteCommand(statement, connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Makes a symbolic link named name inside folder that points to target as given, and waits
        /// so the link exists before the next step.
        /// </summary>
        private static void Link(string folder, string target, string name) =>
            Process.Start("ln", $"-s \"{target}\" \"{Path.Combine(folder, name)}\"").WaitForExit();
    }
}
