/*
 * Each test resets state with Sandbox.NewHome, then sets up what the SDK job will read:
 * Chromium-style cookie databases under the application-data folders, whitelist files, config
 * values or a registry entry. It calls one BrowserCookieHelper, ProcessHelper or Generic job and
 * checks both its return value and what it left behind. That can be the remaining cookie hosts,
 * config keys, registry values or a signalled named event. The stores keep their Windows names,
 * but ln, chmod, pkill, /bin/sleep and a /bin/sh script tie the tests to a Unix host.
 */
using Microsoft.Win32;
using PrivacyCore.Models.Constants;
using PrivacyCore.Models.Enum;
using PrivacySDK.Helper;
using PrivacySDK.Models.Enum;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PrivacyTests
{
    /// <summary>
    /// PrivacySDK's jobs, called as a host program would, on browser stores made here.
    /// </summary>
    [Collection("Core")]
    public class SdkJobsTests
    {
        private static PrivacyCore.PrivacyCore Core => PrivacyCore.PrivacyCore.Instance;

        private static string Local => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        private static string Roaming => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// The two builders differ only in folder: Chrome under local application data, Opera under
        /// roaming.
        /// </summary>
        private static string ChromeStore(params string[] hosts) => CookieStore(Path.Combine(Local, "Google/Chrome/User Data/Default"), hosts);

        private static string OperaStore(params string[] hosts) => CookieStore(Path.Combine(Roaming, "Opera Software/Opera Stable"), hosts);

        /// <summary>
        /// A Chromium cookie store; "cookies" links to "Cookies" as Windows' file names ignore case.
        /// </summary>
        private static string CookieStore(string folder, string[] hosts)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "Cookies");
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                // Two columns are enough for host_key queries. Every host gets one cookie named
                // id, so a store's row count equals its host count.
                new SQLiteCommand("CREATE TABLE cookies (host_key TEXT, name TEXT)", connection).ExecuteNonQuery();
                foreach (var host in hosts)
                {
                    var insert = new SQLiteCommand("INSERT INTO cookies VALUES (@host, 'id')", connection);
                    insert.Parameters.AddWithValue("@host", host);
                    insert.ExecuteNonQuery();
                }
            }
            // WaitForExit makes sure the lowercase link exists before any helper opens the store.
            Process.Start("ln", "-s Cookies \"" + Path.Combine(folder, "cookies") + "\"").WaitForExit();
            return path;
        }

        private static List<string> Hosts(string store)
        {
            using (var connection = new SQLiteConnection("Data Source=" + store))
            {
                connection.Open();
                // Sorting by host_key lets the assertions compare against fixed ordered arrays.
                var reader = new SQLiteCommand("SELECT host_key FROM cookies ORDER BY host_key", connection).ExecuteReader();
                var hosts = new List<string>();
                while (reader.Read())
                    hosts.Add(reader.GetString(0));
                return hosts;
            }
        }

        private static void Lines(string path, params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path.Replace('\\', '/')));
            File.WriteAllLines(path, lines);
        }

        [Fact]
        public void CookieCountsLeaveOutDefaultWhitelistedHosts()
        {
            Sandbox.NewHome();
            // ".keep.org" with a leading dot and "keep.org" must both match the default entry
            // "Keep.org", so matching ignores case and that dot. This leaves a.com and b.com for
            // Chrome and c.com for Opera.
            ChromeStore("a.com", "b.com", ".keep.org");
            OperaStore("c.com", "keep.org");
            Lines(Core.GetDefaultCookieWhitelistPath(), "Keep.org");

            var counts = new BrowserCookieHelper().GetCookieCount();

            Assert.Equal(2, counts.GoogleChrome);
            Assert.Equal(1, counts.Opera);
            // There is no Firefox store, so its count is zero.
            Assert.Equal(0, counts.MozillaFirefox);
            // TotalCookies is the sum of the browser counts: 2 + 1 + 0 = 3.
            Assert.Equal(3, counts.TotalCookies);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]     // no user whitelist: the default one still keeps its hosts
        public void ClearingOneBrowserSavesSelectionAndKeepsWhitelistedHosts(bool userWhitelist)
        {
            Sandbox.NewHome();
            string store = ChromeStore("a.com", "b.com", "keep.org", "mail.keep.org");
            if (userWhitelist)
                Lines(Core.WhitelistHelper.GetCookieWhitelistPath(), "keep.org|1700000000");
            else
                Lines(Core.GetDefaultCookieWhitelistPath(), "keep.org");

            // The anonymous selection object is expected to be stored as JSON under
            // ClearDataSelectionSettingCH, and the final true to save IsSaveMySetting, as the
            // asserts below check.
            int cleared = new BrowserCookieHelper().ClearSelectedContent(new List<BrowserAttribute> { BrowserAttribute.HTTPCookies }, Browsers.Chrome, new { HTTPCookies = true }, true);

            // Only a.com and b.com go. mail.keep.org survives with keep.org, so a whitelisted
            // domain also covers the hosts under it.
            Assert.Equal(2, cleared);
            Assert.Equal(new[] { "keep.org", "mail.keep.org" }, Hosts(store));
            Assert.Equal("{\"HTTPCookies\":true}", Core.ConfigHelper.GetValue(ConfigKey.ClearDataSelectionSettingCH));
            Assert.Equal("True", Core.ConfigHelper.GetValue(ConfigKey.IsSaveMySetting));
        }

        [Fact]
        public void ClearingAllBrowsersAddsTheirClearedCounts()
        {
            Sandbox.NewHome();
            string chrome = ChromeStore("a.com", "keep.org");
            string opera = OperaStore("b.com", "c.com");
            Lines(Core.WhitelistHelper.GetCookieWhitelistPath(), "keep.org");

            // The total of 3 is a.com from Chrome plus b.com and c.com from Opera. keep.org stays
            // even though its whitelist line has no timestamp.
            Assert.Equal(3, new BrowserCookieHelper().ClearSelectedContentForAllBrowsers(new List<BrowserAttribute> { BrowserAttribute.HTTPCookies }));
            Assert.Equal(new[] { "keep.org" }, Hosts(chrome));
            Assert.Empty(Hosts(opera));
        }

        [Fact]
        public void SchedulerClearsHistoryButNotCookies()
        {
            Sandbox.NewHome();
            string store = ChromeStore("a.com");
            // History sits beside Cookies in the same profile folder.
            string history = Path.Combine(Path.GetDirectoryName(store), "History");
            File.WriteAllText(history, "visits");

            // The return is 0 because scheduled clearing leaves cookies alone, while the History
            // file is removed and a.com remains.
            Assert.Equal(0, new BrowserCookieHelper().ClearCookiesOnScheduler("chrome.exe"));
            Assert.False(File.Exists(history));
            Assert.Equal(new[] { "a.com" }, Hosts(store));
        }

        [Fact]
        public void ClearingIsRefusedWhileTheBrowserRuns()
        {
            string home = Sandbox.NewHome();
            string store = ChromeStore("a.com");
            var attributes = new List<BrowserAttribute> { BrowserAttribute.HTTPCookies };
            string chrome = Path.Combine(home, "chrome.exe");
            // A copy of /bin/sleep named chrome.exe gives a running process with the browser's
            // file name.
            File.Copy("/bin/sleep", chrome);
            using (var browser = Process.Start(chrome, "30"))
            {
                // The pause gives the process time to start before the helper looks for it.
                Thread.Sleep(200);
                // While the process runs, the call returns false and the store stays untouched.
                Assert.False(new BrowserCookieHelper().ClearBrowserHistoryAndStoredData(attributes, "chrome.exe"));
                // Nothing was removed, so nothing is reported as cleared.
                Assert.Equal(0, new BrowserCookieHelper().ClearSelectedContent(attributes, Browsers.Chrome, new { HTTPCookies = true }, true));
                Assert.Equal(new[] { "a.com" }, Hosts(store));
                // Kill is followed by WaitForExit so the process is gone before the retry below;
                // otherwise the retry could still see it.
                browser.Kill();
                browser.WaitForExit();
            }
            Assert.True(new BrowserCookieHelper().ClearBrowserHistoryAndStoredData(attributes, "chrome.exe"));
            Assert.Empty(Hosts(store));
        }

        [Fact]
        public void ClearedCountsAccumulate()
        {
            Sandbox.NewHome();
            var helper = new BrowserCookieHelper();
            // Each call adds to the stored counts: 5 then 3 gives 8 in the total, daily and weekly
            // keys, since both calls happen within this test.
            helper.UpdateCookieDataAfterClearing(5);
            helper.UpdateCookieDataAfterClearing(3);

            foreach (var key in new[] { ConfigKey.TotalCookiesCleared, ConfigKey.CookieClearedToday, ConfigKey.CookieClearedByWeek })
                Assert.Equal("8", Core.ConfigHelper.GetValue(key));
        }

        [Fact]
        public void FilterStartsOnceAndStopsBySignal()
        {
            string home = Sandbox.NewHome();
            string filter = Path.Combine(home, "filter.sh"), log = Path.Combine(home, "filter.log");
            // The script appends its arguments to the log and then execs sleep 31. The started
            // process therefore keeps running under a command line that pkill can match at the
            // end.
            File.WriteAllText(filter, "#!/bin/sh\necho \"$@\" >> '" + log + "'\nexec sleep 31\n");
            Process.Start("chmod", "+x \"" + filter + "\"").WaitForExit();
            // The value is stored quoted, the way the uninstaller tests show the installer writing
            // it.
            Core.RegistryHelper.SaveHKLMKeyValue("EllaLioFilter", "\"" + filter + "\"");
            var helper = new ProcessHelper();
            // The event is created non-signalled under the name GetEventWaitForNFClose returns, so
            // StopFilter must set that same named event.
            using (var closed = new EventWaitHandle(false, EventResetMode.ManualReset, Core.GetEventWaitForNFClose()))
            {
                Assert.True(helper.StartFilter());
                // A second start still returns true but must not launch again: the log holds a
                // single line.
                Assert.True(helper.StartFilter());
                Assert.Equal(new[] { "--pn=EllaLio --test=false" }, File.ReadAllLines(log));

                Assert.True(helper.StopFilter());
                // WaitOne(0) checks, without blocking, that StopFilter set the event.
                Assert.True(closed.WaitOne(0));
            }
            // pkill ends the sleep that the script's exec left running.
            Process.Start("pkill", "-f \"sleep 31\"").WaitForExit();
        }

        [Fact]
        public void FilterMissingFromRegistryIsNotSignalled()
        {
            Sandbox.NewHome();
            // With no filter value in the registry, StopFilter returns false.
            Assert.False(new ProcessHelper().StopFilter());
        }

        private static void Config(params string[] pairs)
        {
            // Arguments are read as key, value, key, value, so the array must have an even length.
            for (int i = 0; i < pairs.Length; i += 2)
                Core.ConfigHelper.UpdateValueByKey(pairs[i], pairs[i + 1]);
        }

        [Fact]
        public void PrivacyScoreIsComputedAndStored()
        {
            Sandbox.NewHome();
            ChromeStore("a.com");
            Config(ConfigKey.GlobalFGChangesNetFilter, "true", ConfigKey.GlobalFGChangesCH, "false", ConfigKey.CookieClearIntervalCH, "24");
            Lines(Core.WhitelistHelper.GetCookieWhitelistPath(), "a.com", "b.com", "c.com");

            // 20 (filter) + 80 (a browser) - 10 (Chrome off) - 40 (no protection: four missing)
            // - 4 (daily schedule) - 6 (three whitelisted)
            Assert.Equal(40, new Generic(Products.EllaLio).GetPrivacyScore(false, false));
            // The score is also written as text to the HKCU PrivacyScore value.
            Assert.Equal("40", Core.RegistryHelper.GetHKCUKeyValue("PrivacyScore"));
            // After scoring, the Firefox interval key reads 0 even though the test never set it.
            Assert.Equal("0", Core.ConfigHelper.GetValue(ConfigKey.CookieClearIntervalFF));
        }

        [Fact]
        public void TalneniaScoreIsNotStored()
        {
            Sandbox.NewHome(Products.Talnenia);
            ChromeStore("a.com");
            Config(ConfigKey.GlobalFGChangesNetFilter, "true", ConfigKey.GlobalFGChangesCH, "true", ConfigKey.EnabledSchedCookieClearing, "true", ConfigKey.ClearCookiesInterval, "6");

            // 20 (filter) + 20 (six-hourly clearing) + 50 (a browser, protected)
            Assert.Equal(90, new Generic(Products.Talnenia).GetPrivacyScore(false, false));
            // For Products.Talnenia no PrivacyScore value is written.
            Assert.Null(Core.RegistryHelper.GetHKCUKeyValue("PrivacyScore"));
        }

        [Theory]
        [InlineData(false, "1", 64)]        // 10 (filter) + 60 (a browser, protected, hourly) - 6 (whitelist)
        [InlineData(true, "1", 94)]         // the same + 30 for the VPN
        [InlineData(true, "often", 0)]      // a non-numeric interval fails the whole score
        public void VpnPointsGoToEliteOnly(bool isElite, string interval, int expected)
        {
            Sandbox.NewHome();
            ChromeStore("a.com");
            Config(ConfigKey.GlobalFGChangesNetFilter, "true", ConfigKey.VpnNetworkState, "4", ConfigKey.GlobalFGChangesCH, "true", ConfigKey.CookieClearIntervalCH, interval);
            Lines(Core.WhitelistHelper.GetCookieWhitelistPath(), "a.com", "b.com", "c.com");

            // With the first argument fixed at true, only isElite decides whether the VPN points
            // are added.
            Assert.Equal(expected, new Generic(Products.EllaLio).GetPrivacyScore(true, isElite));
        }

        [Fact]
        public void ScoreDoesNotGoBelowZero()
        {
            Sandbox.NewHome();
            ChromeStore("a.com");
            Lines(Core.WhitelistHelper.GetCookieWhitelistPath(), "a", "b", "c", "d", "e", "f");

            // 80 - 10 (Chrome off) - 40 (four missing, no protection) - 6 (no schedule) - 24 (no schedules anywhere) - 10 (whitelist)
            Assert.Equal(0, new Generic(Products.EllaLio).GetPrivacyScore(false, false));
            // The listed terms sum to 80 - 90 = -10. The clamped 0, not the negative sum, is what
            // reaches the registry.
            Assert.Equal("0", Core.RegistryHelper.GetHKCUKeyValue("PrivacyScore"));
        }
    }
}
