/*
 * Each fact calls Sandbox.NewHome first, seeds rows through Exec or a whitelist file on disk, and
 * then checks what TrackingHelper, InterceptHelper and WhitelistHelper read back. The Core
 * collection keeps these tests from running alongside the other Core classes, which all reach the
 * same PrivacyCore.Instance singleton and its database.
 */
using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace PrivacyTests
{
    /// <summary>
    /// The PrivacyCore rules the native-messaging host's jobs rest on, on a product database made here.
    /// </summary>
    [Collection("Core")]
    public class NativeHelperRulesTests
    {
        private static PrivacyCore.PrivacyCore Core => PrivacyCore.PrivacyCore.Instance;

        private static void Exec(string sql, params object[] values)
        {
            using (var connection = DBHelper.Open())
            using (var command = new SQLiteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Converts a minute offset into the epoch value stored in the DateTime columns, counted
        /// back from local now. For example, Ago(10) is ten minutes before the call, so any window
        /// reaching back further than ten minutes includes it.
        /// </summary>
        private static double Ago(double minutes) => DateTime.Now.AddMinutes(-minutes).LocalToEpochNoNull();

        /// <summary>
        /// The cases expect the subdomain to be dropped, including under a two-part suffix like
        /// co.uk, and letters to be lower-cased. An IP keeps its full form, while a non-http
        /// scheme, plain text and null all give an empty string.
        /// </summary>
        [Theory]
        [InlineData("https://www.example.com/path?q=1", "example.com")]
        [InlineData("http://news.bbc.co.uk/x", "bbc.co.uk")]
        [InlineData("Shop.Example.ORG", "example.org")]
        [InlineData("http://127.0.0.1:8080/", "127.0.0.1")]
        [InlineData("chrome://newtab/", "")]
        [InlineData("not a url", "")]
        [InlineData(null, "")]
        public void DomainFromUrl(string url, string domain) => Assert.Equal(domain, GetDomain.GetDomainFromUrl(url));

        [Fact]
        public void TrackerWindowAndTopTrackers()
        {
            Sandbox.NewHome();
            void Add(string source, string category, double minutesAgo) =>
                Exec("INSERT INTO Trackings (Source, Category, DateTime) VALUES (@p0, @p1, @p2)", source, category, Ago(minutesAgo));
            // Three rows fall within 30 days and two are 40 days old, so the month window should
            // hold only the first three.
            Add("www.news.com", "media", 10);
            Add("www.news.com", "news", 5);
            Add("shop.com", "shopping", 20);
            Add("www.news.com", "news", 40 * 24 * 60);
            Add("old.com", "old", 40 * 24 * 60);

            var month = Core.TrackingHelper.GetTrackersMinutesBefore(30 * 24 * 60);
            // Newest comes first (5, 10, then 20 minutes ago), which is why month[0] carries news
            // and not media.
            Assert.Equal(new[] { "www.news.com", "www.news.com", "shop.com" }, month.Select(t => t.Source));
            Assert.Equal("news", month[0].Category);
            // A seven-minute window catches only the row from 5 minutes ago.
            Assert.Single(Core.TrackingHelper.GetTrackersMinutesBefore(7));
            // MainWindow counts the trackers whose source holds the active page's domain.
            string domain = GetDomain.GetDomainFromUrl("https://www.news.com/today");
            Assert.Equal(2, month.Count(t => t.Source.Contains(domain)));

            var top = Assert.Single(Core.TrackingHelper.GetTopTrackers(1, 60));
            Assert.Equal(("www.news.com", "news", 2), (top.Source, top.Category, top.Count));
            Assert.Equal(new[] { "www.news.com", "shop.com" }, Core.TrackingHelper.GetTopTrackers(3, 60).Select(t => t.Source));
            // A window of 0 yields an empty list rather than an error.
            Assert.Empty(Core.TrackingHelper.GetTopTrackers(3, 0));
        }

        [Fact]
        public void FingerprintHistoryKeepsTheLastN()
        {
            Sandbox.NewHome();
            // IDs 1 to 12 are stamped 99 down to 88 minutes ago, so a higher id is newer.
            for (int i = 1; i <= 12; i++)
                Exec("INSERT INTO Obfuscations (AvatarID, AvatarName, DateTime) VALUES (@p0, @p1, @p2)", i, "Avatar" + i, Ago(100 - i));

            var history = Core.TrackingHelper.GetLastNObfuscationHistory(10);
            // The newest ten come back newest first, ids 12 down to 3; ids 1 and 2 fall off.
            Assert.Equal(Enumerable.Range(3, 10).Reverse(), history.Select(h => h.AvatarID));
            Assert.Equal("Avatar12", history[0].AvatarName);
            Assert.True(history[0].DateTime > history[9].DateTime);
            Assert.Empty(Core.TrackingHelper.GetLastNObfuscationHistory(0));
        }

        [Fact]
        public void UAInterceptWithPluginLookup()
        {
            Sandbox.NewHome();
            // The Plugins value mixes a known id, an empty entry, a non-number and an id with no
            // Plugins row. The Firefox row leaves the column out.
            Exec("INSERT INTO UAIntercept (Browser, UserAgent, Plugins) VALUES (@p0, 'UA-Chrome', '1,,x,7')", (int)Browsers.GoogleChrome);
            Exec("INSERT INTO UAIntercept (Browser, UserAgent) VALUES (@p0, 'UA-Firefox')", (int)Browsers.MozillaFirefox);
            Exec("INSERT INTO Plugins (Id, Name, FileName, Description) VALUES (1, 'PDF Viewer', 'internal-pdf-viewer', 'Portable Document Format')");

            // The row is stored under (int)Browsers.GoogleChrome and read through Browsers.Chrome,
            // so the lookup must reach that same row.
            var ua = Core.InterceptHelper.GetUAIntercept(Browsers.Chrome);
            Assert.Equal(("UA-Chrome", "1,,x,7"), (ua.UserAgent, ua.Plugins));
            // As MainWindow does: numeric ids are looked up, unknown ones give null and are skipped.
            var plugins = ua.Plugins.Split(',').Where(p => int.TryParse(p, out _))
                .Select(p => Core.InterceptHelper.GetPluginByID(int.Parse(p))).Where(p => p != null);
            // Only "1" survives: "" and "x" fail TryParse, and 7 has no Plugins row, so its lookup
            // gives null.
            Assert.Equal("internal-pdf-viewer", Assert.Single(plugins).FileName);
            // A row without a Plugins value reads back as an empty string, not null.
            Assert.Equal("", Core.InterceptHelper.GetUAIntercept(Browsers.Firefox).Plugins);
            // A browser with no UAIntercept row gives null.
            Assert.Null(Core.InterceptHelper.GetUAIntercept(Browsers.Opera));
        }

        [Fact]
        public void WhitelistAddAndDelete()
        {
            Sandbox.NewHome(Products.Premium);
            var whitelist = Core.WhitelistHelper;
            // The backslashes in the returned path are turned into the host separator so the
            // folder and file can be created here.
            string path = whitelist.GetCookieWhitelistPath().Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, new[] { "other.com|1700000000" });
            string domain = GetDomain.GetDomainFromUrl("https://www.example.com/page");

            // Adding the same domain twice must leave a single line, appended after the existing
            // entry and without a timestamp suffix.
            whitelist.AddCookieWhitelistEntryWithoutTimestamp(domain, out bool locked);
            whitelist.AddCookieWhitelistEntryWithoutTimestamp(domain, out locked);
            Assert.False(locked);
            Assert.Equal(new[] { "other.com|1700000000", "example.com" }, whitelist.GetCookieWhitelistFromFile());

            // Deleting removes only the matching line and leaves the timestamped entry as it was.
            whitelist.DeleteCookieWhitelistEntry(domain, out locked);
            Assert.False(locked);
            Assert.Equal(new[] { "other.com|1700000000" }, whitelist.GetCookieWhitelistFromFile());
        }
    }
}
