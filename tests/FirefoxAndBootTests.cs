/*
 * Checks that the Firefox profile is read from profiles.ini in both of its layouts and when the
 * file is absent. It also checks that Firefox cookies are counted and cleared in the profile
 * found, and that turning start-at-boot on and then off sends the expected schtasks commands to
 * cmd.exe. Each test first calls Sandbox.NewHome, so app data and registry values start empty. The
 * Firefox tests build profiles.ini through ProfilesIni; the boot test puts the logging cmd.exe
 * first on PATH and compares the lines it logs.
 */
using PrivacyCore.Models.Enum;
using PrivacySDK.Helper;
using PrivacySDK.Models.Enum;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PrivacyTests
{
    /// <summary>
    /// The two jobs that call Windows itself, run against the stand-ins in stubs/: FirefoxHelper
    /// reads profiles.ini through stubs/kernel32, start-at-boot starts stubs/cmd/cmd.exe.
    /// </summary>
    [Collection("Core")]
    public class FirefoxAndBootTests
    {
        /// <summary>
        /// Lies under roaming app data, which NewHome points into the fresh home folder.
        /// </summary>
        private static string Firefox => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla/Firefox");

        /// <summary>
        /// Windows ignores case and the code spells the folder both Mozilla\Firefox and
        /// Mozilla\firefox, so "firefox" links to "Firefox".
        /// </summary>
        private static void ProfilesIni(string text)
        {
            Directory.CreateDirectory(Firefox);
            // The target is relative, so the link resolves beside itself; this runs once per home,
            // since every test makes a new one.
            Process.Start("ln", "-s Firefox \"" + Path.Combine(Path.GetDirectoryName(Firefox), "firefox") + "\"").WaitForExit();
            File.WriteAllText(Path.Combine(Firefox, "profiles.ini"), text);
        }

        // Past 500 bytes of section names and 250 of a value, so the callers' buffers must grow.
        private static readonly string ManyProfiles = string.Concat(Enumerable.Range(1, 60).Select(i => $"[Profile{i}]\nName=p{i}\nPath=Profiles/p{i}\n\n"));
        /// <summary>
        /// This is 300 x characters of path, longer than a 250-byte value buffer, so the expected
        /// value checks that the whole string comes back.
        /// </summary>
        private static readonly string LongPath = "Profiles/" + new string('x', 300) + ".default-release";

        /// <summary>
        /// In "install" the Install section's Default is used, though it comes after 60 profiles;
        /// in "profiles" there is no Install section and the profile marked Default=1 wins over the
        /// later Profile61; in "none" there is no profiles.ini, and the result is the empty string.
        /// </summary>
        [Theory]
        [InlineData("install")]
        [InlineData("profiles")]
        [InlineData("none")]
        public void FirefoxProfileComesFromProfilesIni(string layout)
        {
            Sandbox.NewHome();
            if (layout == "install")
                ProfilesIni("[General]\nStartWithLastProfile=1\n\n" + ManyProfiles + "[Install4F96D1932A9F858E]\nDefault=" + LongPath + "\nLocked=1\n");
            else if (layout == "profiles")
                ProfilesIni(ManyProfiles + "[Profile0]\nName=default\nIsRelative=1\nPath=Profiles/abc.default\nDefault=1\n[Profile61]\nPath=Profiles/last\n");

            string expected = layout == "install" ? LongPath : layout == "profiles" ? "Profiles/abc.default" : "";
            Assert.Equal(expected, new FirefoxHelper().ReadFirefoxProfile());
        }

        [Fact]
        public void FirefoxCookiesAreCountedAndClearedInTheProfileFound()
        {
            Sandbox.NewHome();
            // The Install section's Default names the folder where cookies.sqlite is created just
            // below.
            ProfilesIni("[General]\nVersion=2\n[Profile0]\nPath=Profiles/abc.default-release\n[Install4F96D1932A9F858E]\nDefault=Profiles/abc.default-release\n");
            string profile = Path.Combine(Firefox, "Profiles/abc.default-release");
            Directory.CreateDirectory(profile);
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(profile, "cookies.sqlite")))
            {
                connection.Open();
                new SQLiteCommand("CREATE TABLE moz_cookies (baseDomain TEXT, name TEXT); INSERT INTO moz_cookies VALUES ('a.com', 'id'), ('b.com', 'id'), ('c.com', 'id')", connection).ExecuteNonQuery();
            }
            var helper = new BrowserCookieHelper();

            Assert.Equal(3, helper.GetCookieCount().MozillaFirefox);
            // The clear reports 3, one for each row inserted, and the recount in the same file
            // then finds 0.
            Assert.Equal(3, helper.ClearSelectedContent(new List<BrowserAttribute> { BrowserAttribute.HTTPCookies }, Browsers.Firefox, null, false));
            Assert.Equal(0, helper.GetMozillaFirefoxCookieCount());
        }

        [Theory]
        [InlineData(Products.EllaLio)]  // install folder from the HKLM uninstall key
        [InlineData(Products.AVGO)]     // install folder from HKCU
        public void StartAtBootCreatesAndDeletesTheScheduledTask(Products product)
        {
            string home = Sandbox.NewHome(product);
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary's folder to the first ancestor that holds stubs/cmd.
            while (!Directory.Exists(Path.Combine(stubs, "stubs/cmd")))
                stubs = Path.GetDirectoryName(stubs);
            // Prepended with ':' as the Unix separator, so the cmd.exe the code starts is found
            // here before any other.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs/cmd") + ":" + Environment.GetEnvironmentVariable("PATH"));
            string log = Path.Combine(home, "cmd.log"), install = Path.Combine(home, "Program Files", product.ToString());
            // Tells the logging cmd.exe which file it appends each call's arguments to, one line
            // per call.
            Environment.SetEnvironmentVariable("CMD_LOG", log);
            var core = PrivacyCore.PrivacyCore.Instance;
            // Stored quoted, in the same form as the install location, and under the registry root
            // each product reads.
            if (product == Products.AVGO)
                core.RegistryHelper.SaveHKCUKeyValue("InstallLocation", "\"" + install + "\"");
            else
                core.RegistryHelper.SaveHKLMKeyValue("InstallLocation", "\"" + install + "\"");

            new ProcessHelper().ExecuteAppStartAtSystemBootSettingFunctionality(true);
            new ProcessHelper().ExecuteAppStartAtSystemBootSettingFunctionality(false);

            // Mono splits Arguments with shell rules, so the unquoted backslashes of the task
            // name (\Microsoft\Windows\<App>\<App>Start) do not reach the program.
            string task = $"MicrosoftWindows{product}{product}Start";
            // The create call passes /K and the XML file named after the product with Start, in
            // the install folder; the delete call passes /C; both pass /f.
            Assert.Equal(new[]
            {
                $"/K schtasks /create /xml \"{install}\\{product}Start.xml\" /TN {task} /f",
                $"/C schtasks /delete /TN {task} /f",
            }, File.ReadAllLines(log));
        }
    }
}
