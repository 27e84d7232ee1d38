/*
 * Drives LicenseHelper's free, trial and key-activation paths and its two anti-track licence
 * calculations, then checks the licence returned and the HKCU values left behind. Every test
 * starts with Sandbox.NewHome and then Reset, because LicenseHelper keeps its key and its
 * availability flags in static fields that carry over from one test to the next. Registry values
 * are read back as strings through Reg, and State compares the three counters p_atlst, p_tos and
 * p_atlex together. Dates are stored as epoch seconds counted back from now, so expected day
 * counts are worked out from DateTime.Now and not fixed.
 */
using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
using PrivacySDK.Lic;
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace PrivacyTests
{
    /// <summary>
    /// LicenseHelper's jobs against the licence-server stand-in, which refuses every key (error 101).
    /// </summary>
    [Collection("Core")]
    public class LicenseTests
    {
        private static PrivacyCore.PrivacyCore Core => PrivacyCore.PrivacyCore.Instance;

        /// <summary>
        /// Null when the value is absent, which many tests assert for values that must not be
        /// written.
        /// </summary>
        private static string Reg(string name) => Core.RegistryHelper.GetHKCUKeyValue(name)?.ToString();

        private static void Set(string name, string value) => Core.RegistryHelper.SaveHKCUKeyValue(name, value);

        /// <summary>
        /// Epoch seconds of the moment daysAgo days back, cut to a whole number and written as text
        /// so it can go straight to Set.
        /// </summary>
        private static string Epoch(int daysAgo) => ((int)DateTime.Now.AddDays(-daysAgo).LocalToEpochNoNull()).ToString();

        /// <summary>
        /// Whole days from now to one calendar month after that moment, rounded; for example, 10
        /// days back gives about 20 or 21, depending on the month's length.
        /// </summary>
        private static int MonthLeft(int daysAgo) => (int)Math.Round((DateTime.Now.AddDays(-daysAgo).AddMonths(1) - DateTime.Now).TotalDays);

        // Static state as if nothing were stored; HKLM InstallDate set, else p_tos is always 0.
        private static void Reset(string key = "", bool seenHowTo = false, bool freemium = false, int installDaysAgo = -1)
        {
            // These static fields outlive a test, so they are set back by hand here.
            LicenseHelper.ActivationKey = key;
            LicenseHelper.TrialAvailable = LicenseHelper.EliteAvailable = LicenseHelper.DWSAvailable = false;
            Core.RegistryHelper.SaveHKLMKeyValue("InstallDate", "20260101");
            // HasSeenHowTo is kept in the config file, not in the registry.
            if (seenHowTo)
                Core.ConfigHelper.UpdateValueByKey("HasSeenHowTo", "true");
            if (freemium)
                Set("isFreemiumAvailable", "true");
            // The default of -1 leaves epochAtInstall unset.
            if (installDaysAgo >= 0) Set("epochAtInstall", Epoch(installDaysAgo));
        }

        /// <summary>
        /// Compares registry strings, so a value that was never written reads as null and fails
        /// against "0".
        /// </summary>
        private static void State(string atlst, string tos, string atlex)
        {
            Assert.Equal(atlst, Reg("p_atlst"));
            Assert.Equal(tos, Reg("p_tos"));
            Assert.Equal(atlex, Reg("p_atlex"));
        }

        [Fact]
        public void GetLicenseIsFreeWhenKeyServerDoesNotOpen()
        {
            Sandbox.NewHome(Products.EllaLio);
            Reset();
            // A running trial; the freemium path is only reached once OpenKeySrv succeeded.
            Set("IsFreemiumAvailable", "true");
            Set("UserEmail", "a@b.co");
            Set("epochAtInstall", Epoch(5));
            // The key server does not open, so the result is Free, even with the trial values set
            // above.
            Assert.Equal(License.Free, LicenseHelper.GetLicense());
        }

        [Fact]
        public void TrialActivateSavesEmailAndStoresTheLicenceGot()
        {
            Sandbox.NewHome(Products.EllaLio);
            Reset();
            LicenseHelper.TrialAvailable = true;
            // FreeActiveValid goes in and Free comes back out, the same value that is written to
            // LicenseType; the email is saved to both the registry and the config.
            Assert.True(LicenseHelper.TrialActivate("a@b.co", " Welcome ", License.FreeActiveValid, out var updated));
            Assert.Equal(License.Free, updated);
            Assert.Equal("a@b.co", Reg("UserEmail"));
            Assert.Equal("a@b.co", Core.ConfigHelper.GetValue("UserEmail"));
            Assert.Equal("Free", Reg("LicenseType"));
            Assert.Equal("Done", Core.ConfigHelper.GetValue("OnBoardingSteps"));
        }

        /// <summary>
        /// Having no trial on offer, or giving an email that fails the format check, refuses before
        /// anything is stored: the licence comes back unchanged and UserEmail stays unset.
        /// </summary>
        [Theory]
        [InlineData(false, "a@b.co")]
        [InlineData(true, "not-an-email")]
        public void TrialActivateRefusesWithoutTrialOrValidEmail(bool trial, string email)
        {
            Sandbox.NewHome(Products.EllaLio);
            Reset();
            LicenseHelper.TrialAvailable = trial;
            Assert.False(LicenseHelper.TrialActivate(email, "welcome", License.FreeActiveValid, out var updated));
            Assert.Equal(License.FreeActiveValid, updated);
            Assert.Null(Reg("UserEmail"));
        }

        [Fact]
        public void LicenseActivateReportsRefusedKeyAsNotFound()
        {
            Sandbox.NewHome(Products.EllaLio);
            Reset();
            // Email and key are both well formed, so the server's refusal, code 101, is reported
            // as activation_key_not_found and neither the key nor a licence type is kept.
            Assert.Equal("activation_key_not_found", LicenseHelper.LicenseActivate("a@b.co", "ABCD-1234", "welcome", License.Free, out var updated));
            Assert.Equal(License.Free, updated);
            Assert.Null(Reg("ActivationKey"));
            Assert.Null(Reg("LicenseType"));
        }

        /// <summary>
        /// The email and key format checks come first. The fourth row has a saved UserEmail and
        /// FreeActiveValid, so it gets past the empty email and on to the refused key. With no
        /// server URL set, FreeActive stops at no_internet.
        /// </summary>
        [Theory]
        [InlineData("", "ABCD-1234", License.Free, null, "invalid_email")]
        [InlineData("a@b", "ABCD-1234", License.Free, null, "invalid_email")]
        [InlineData("a@b.co", "AB CD!", License.Free, null, "invalid_activation_key")]
        [InlineData("", "ABCD-1234", License.FreeActiveValid, "a@b.co", "activation_key_not_found")]
        [InlineData("a@b.co", "ABCD-1234", License.FreeActive, null, "no_internet")]
        public void LicenseActivateRules(string email, string key, License current, string savedEmail, string expected)
        {
            Sandbox.NewHome(Products.EllaLio);
            Reset();
            if (savedEmail != null) Set("UserEmail", savedEmail);
            Assert.Equal(expected, LicenseHelper.LicenseActivate(email, key, "", current, out var updated));
            Assert.Equal(current, updated);
            Assert.Null(Reg("LicenseType"));
        }

        [Theory]
        [InlineData(License.FreeActive, "activation_key_not_found", null)]
        [InlineData(License.PlusActive, "", "PlusActive")]
        public void LicenseActivateWithInternet(License current, string expected, string stored)
        {
            Sandbox.NewHome(Products.EllaLio);
            Reset();
            // Port 0 makes the system pick a free port; the listener is stopped at once so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Any answer counts as internet; the vendor API calls get 404.
            var server = new HttpListener();
            server.Prefixes.Add(url + "/");
            server.Start();
            // Answers every request with 404 until Close makes GetContext throw, which ends the
            // loop.
            Task.Run(() => { try { while (true) { var c = server.GetContext(); c.Response.StatusCode = 404; c.Response.Close(); } } catch { } });
            // GetServerUrl reads this variable, so every address the code contacts goes to this
            // listener.
            Environment.SetEnvironmentVariable("PRIVACYCORE_SERVER_URL", url);
            try
            {
                // FreeActive is still refused as not found, while PlusActive returns an empty
                // string and stores PlusActive as LicenseType.
                Assert.Equal(expected, LicenseHelper.LicenseActivate("a@b.co", "ABCD-1234", "", current, out var updated));
                Assert.Equal(current, updated);
                Assert.Equal(stored, Reg("LicenseType"));
            }
            finally
            {
                // Cleared in finally, so that a failing assert does not leave later tests pointing
                // at a closed listener.
                Environment.SetEnvironmentVariable("PRIVACYCORE_SERVER_URL", null);
                server.Close();
            }
        }

        [Fact]
        public void ActivateAntiTrackLicenseReportsRefusedKeyAsNotFound()
        {
            Sandbox.NewHome(Products.Antitrack);
            Reset();
            // A refused key leaves neither ActivationKey nor p_acp written.
            Assert.Equal("activation_key_not_found", LicenseHelper.ActivateAntiTrackLicense("ABCD-1234", License.Free, out var updated));
            Assert.Equal(License.Free, updated);
            Assert.Null(Reg("ActivationKey"));
            Assert.Null(Reg("p_acp"));
        }

        [Fact]
        public void ActivateAntiTrackLicenseChecksKeyFormatFirst()
        {
            Sandbox.NewHome(Products.AntitrackMidalin);
            Reset();
            // A blank key is rejected as activation_key_empty, and the licence passed in comes
            // back unchanged.
            Assert.Equal("activation_key_empty", LicenseHelper.ActivateAntiTrackLicense(" ", License.Free, out var updated));
            Assert.Equal(License.Free, updated);
        }

        [Fact]
        public void GetAntiTrackLicenseInvalidBeforeHowTo()
        {
            Sandbox.NewHome(Products.Antitrack);
            // Freemium and 5 days in, but HasSeenHowTo is unset, so the licence is invalid.
            Reset(freemium: true, installDaysAgo: 5);
            Assert.Equal(License.InvalidLicense, LicenseHelper.GetAntiTrackLicense());
            State("0", "1", "0");
            // Within the last minute, because the call writes the current epoch itself; the config
            // holds the same value.
            Assert.InRange(int.Parse(Reg("epochAtLicenseDisabled")), int.Parse(Epoch(0)) - 60, int.Parse(Epoch(0)));
            Assert.Equal(Reg("epochAtLicenseDisabled"), Core.ConfigHelper.GetValue("epochAtLicenseDisabled"));
        }

        /// <summary>
        /// p_atlex is 30 minus the days since install, so 10 days gives 20; at 40 days the trial is
        /// over, p_atlst is 2 and p_atlex 0; without freemium the result is InvalidLicense.
        /// </summary>
        [Theory]
        [InlineData(true, 10, License.FreeActiveValid, "1", "1", "20")]
        [InlineData(true, 40, License.Free, "2", "1", "0")]
        [InlineData(false, 10, License.InvalidLicense, "0", "1", "0")]
        public void GetAntiTrackLicenseTrialRunsThirtyDaysFromInstall(bool freemium, int installDaysAgo, License expected, string atlst, string tos, string atlex)
        {
            Sandbox.NewHome(Products.Antitrack);
            Reset(seenHowTo: true, freemium: freemium, installDaysAgo: installDaysAgo);
            Assert.Equal(expected, LicenseHelper.GetAntiTrackLicense());
            State(atlst, tos, atlex);
        }

        /// <summary>
        /// A key is stored and the install was 40 days ago. No activation date, or 400 days, gives
        /// p_atlst 4 and p_tos 3; 30 days gives 2 and 3; 100 days gives 6 and 1; every row returns
        /// Free.
        /// </summary>
        [Theory]
        [InlineData(-1, "4", "3")]
        [InlineData(30, "2", "3")]
        [InlineData(100, "6", "1")]
        [InlineData(400, "4", "3")]
        public void GetAntiTrackLicenseWindowsAfterKeyActivation(int activatedDaysAgo, string atlst, string tos)
        {
            Sandbox.NewHome(Products.Antitrack);
            Reset(seenHowTo: true, freemium: true, installDaysAgo: 40);
            Set("ActivationKey", "ABCD-1234");
            Set("epochAtLicenseDisabled", "0");
            if (activatedDaysAgo >= 0) Set("epochAtLicenseActivate", Epoch(activatedDaysAgo));
            // Past 120 days p_atlex counts to the end of the key's year, else it keeps the trial's days.
            int atlex = activatedDaysAgo == 400 ? (int)(DateTime.Now.AddDays(-400).AddYears(1) - DateTime.Now).TotalDays : -10;
            Assert.Equal(License.Free, LicenseHelper.GetAntiTrackLicense());
            State(atlst, tos, atlex.ToString());
        }

        [Fact]
        public void GetMIDALINAntiTrackLicenseIsInvalidInFirstMonthBeforeHowTo()
        {
            Sandbox.NewHome(Products.AntitrackMidalin);
            Reset(freemium: true, installDaysAgo: 5);
            // In the first month, before HasSeenHowTo, the result is invalid, and the counters are
            // the same as in the anti-track case.
            Assert.Equal(License.InvalidLicense, LicenseHelper.GetMIDALINAntiTrackLicense());
            State("0", "1", "0");
        }

        /// <summary>
        /// Here p_atlex counts to one calendar month after install (MonthLeft), not 30 days; at 40
        /// days it is negative and the result is Free. A key whose p_acp is AT_pa_1yr sets avgpa to
        /// 1 and copies epochAtInstall into epochAtPreAuthActivate.
        /// </summary>
        [Theory]
        [InlineData("", null, true, 10, License.FreeActiveValid, "1")]
        [InlineData("", null, false, 40, License.Free, "2")]
        [InlineData("ABCD-1234", "AT_pa_1yr", true, 10, License.FreeActiveValid, "1")]
        public void GetMIDALINAntiTrackLicenseTrialAndPreAuthRunAMonth(string key, string title, bool seenHowTo, int installDaysAgo, License expected, string atlst)
        {
            Sandbox.NewHome(Products.AntitrackMidalin);
            Reset(key, seenHowTo, true, installDaysAgo);
            if (title != null) Set("p_acp", title);
            Assert.Equal(expected, LicenseHelper.GetMIDALINAntiTrackLicense());
            State(atlst, "1", MonthLeft(installDaysAgo).ToString());
            Assert.Equal(title == null ? null : "1", Reg("avgpa"));
            Assert.Equal(title == null ? null : Reg("epochAtInstall"), Reg("epochAtPreAuthActivate"));
        }

        /// <summary>
        /// The key, title and install are stored, without freemium. p_atlex is minus the days since
        /// epochAtLicenseDisabled, so 5 days gives -5, and it is 0 when that value is unset.
        /// LicenseDisabled is true only when the value was set, and epochAtLicenseActivate is
        /// copied from epochAtInstall in every row.
        /// </summary>
        [Theory]
        [InlineData(10, -1, "4", "3", "0")]
        [InlineData(10, 5, "6", "1", "-5")]
        [InlineData(100, 5, "4", "3", "-5")]
        public void GetMIDALINAntiTrackLicenseDisabledOfflineGets60Days(int installDaysAgo, int disabledDaysAgo, string atlst, string tos, string atlex)
        {
            Sandbox.NewHome(Products.AntitrackMidalin);
            Reset("ABCD-1234", true, false, installDaysAgo);
            Set("ActivationKey", "ABCD-1234");
            Set("p_acp", "AT_1yr");
            if (disabledDaysAgo >= 0) Set("epochAtLicenseDisabled", Epoch(disabledDaysAgo));
            Assert.Equal(License.Free, LicenseHelper.GetMIDALINAntiTrackLicense());
            State(atlst, tos, atlex);
            Assert.Equal(Reg("epochAtInstall"), Reg("epochAtLicenseActivate"));
            Assert.Equal(disabledDaysAgo >= 0, LicenseHelper.LicenseDisabled);
        }

        [Fact]
        public void ProcessActivationKeyFromRegistryKeepsLicence()
        {
            Sandbox.NewHome(Products.Antitrack);
            Reset("ABCD-1234");
            // A different key from the one already held keeps the licence passed in and writes no
            // activation date.
            Assert.Equal(License.FreeActiveValid, LicenseHelper.ProcessActivationKeyFromRegistry("EFGH-5678", License.FreeActiveValid));
            Assert.Null(Reg("epochAtLicenseActivate"));
        }

        [Fact]
        public void ProcessActivationKeyFromRegistryRefusedKeepsLicence()
        {
            Sandbox.NewHome(Products.Antitrack);
            Reset("ABCD-1234");
            // A malformed key is refused, and the licence passed in is returned unchanged.
            Assert.Equal(License.Free, LicenseHelper.ProcessActivationKeyFromRegistry("bad key!", License.Free));
            Assert.Null(Reg("epochAtLicenseActivate"));
        }

        [Fact]
        public void EpochSavedOnGermanMachineReadsBackWhole()
        {
            Sandbox.NewHome(Products.Antitrack);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes a comma as the decimal mark, so the value is saved and parsed under
            // that culture, and the whole seconds, 1796960502, must come back.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                double epoch = 1796960502.30837;
                Core.RegistryHelper.SaveHKCUKeyValue("epochAtInstall", epoch);
                decimal.TryParse(Convert.ToString(Core.RegistryHelper.GetHKCUKeyValue("epochAtInstall")), out decimal read);
                Assert.Equal((int)epoch, decimal.ToInt32(read));
            }
            finally
            {
                // Set back in finally, because CurrentCulture belongs to the thread and would
                // otherwise carry into later tests run on it.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
