/*
 * Runs as a browser native-messaging host with a hidden window. A background task reads one
 * length-prefixed JSON request from standard input, and UpdateNativeData polls for up to three
 * seconds for it. The request becomes an action: ExecuteAction either signals the running main
 * application through a named event or starts it with command-line arguments. The method then
 * builds a Response from registry, config, tracking and whitelist data and writes it as one
 * length-prefixed message. The static fields filled in the constructor carry the license list and
 * executable name to each later step, and the process exits afterwards.
 */
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using PrivacyCore.Models.Constants;
using PrivacyCore.Models.Enum;
using PrivacyNativeHelper.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace PrivacyNativeHelper
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Written by OpenStandardStreamIn on a background task and polled by UpdateNativeData;
        /// stays empty if no message arrives.
        /// </summary>
        private static string commandInput = string.Empty;
        /// <summary>
        /// Executable file name of the main application. With its extension stripped it is used to
        /// find the running process, and it is joined to the install folder to start the
        /// application.
        /// </summary>
        private static string MainAppName = string.Empty;
        /// <summary>
        /// License type names that unlock gated features; they are compared against the lowercased,
        /// trimmed registry license type, so a match needs the list to hold the same casing.
        /// </summary>
        private static List<string> AllowedLicense = new List<string>();
        public MainWindow()
        {

            // Set only after the window setup succeeds; errors thrown before that point skip
            // logging and go straight to ReturnEmptyAndClose.
            bool catchBlock = false;
            try
            {
                InitializeComponent();
                // Keeps the host window invisible: fully transparent, out of the taskbar,
                // minimized at the screen origin.
                this.Opacity = 0;
                this.ShowInTaskbar = false;
                this.Left = 0;
                this.Top = 0;
                this.WindowState = WindowState.Minimized;
                catchBlock = true;
                // Both static fields must be filled before UpdateNativeData, which reads them in
                // ExecuteAction, in the process check and in ExecuteCommandWithApp.
                AllowedLicense = PrivacyCore.PrivacyCore.Instance.GetAllowedLicense().ToList();
                MainAppName = PrivacyCore.PrivacyCore.Instance.GetMainApplicationName();

                // Only Chrome, Firefox and Opera get a full reply; a null or any other browser
                // value is logged and answered with an empty Response.
                if (App.Browser == Browsers.Chrome || App.Browser == Browsers.Firefox || App.Browser == Browsers.Opera)
                {
                    UpdateNativeData();
                }
                else
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("No or invalid browser detected " + (App.Browser == null ? "NULL" : App.Browser.String()));
                    // Writes an empty Response and kills the current process.
                    ReturnEmptyAndClose();
                    UpdateNativeData();
                }
                // Ends the process after UpdateNativeData returns, whatever it did; errors inside
                // it are logged there and leave no reply on standard output.
                Environment.Exit(0);
            }
            catch (Exception er)
            {
                if (catchBlock)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(er);
                }
                ReturnEmptyAndClose();
            }
        }

        /// <summary>
        /// Handles one request end to end: works out the effective license type, waits for the
        /// stdin message, runs the requested action, and answers with a filled Response or, when no
        /// intercept data exists for the browser, an empty one.
        /// </summary>
        public void UpdateNativeData()
        {
            try
            {
                // The registry value is lowercased and trimmed, so the comparisons below and
                // against AllowedLicense use lowercase names.
                string licensetype = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("LicenseType").String().ToLower().Trim();
                if (licensetype == "freeunlimited")
                {
                    double epochAtinstall;
                    // If the stored install epoch doesn't parse, TryParse leaves 0 and that value
                    // is still converted to a date.
                    double.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("epochAtInstall")), out epochAtinstall);
                    DateTime freeUnlimitedInstalledDate = epochAtinstall.EpochToLocalNoNull();
                    // Example: an install 31 days ago gives TotalDays 31 > 30, so the license is
                    // reported as freelimited; at exactly 30 days it stays freeunlimited.
                    if ((DateTime.Now - freeUnlimitedInstalledDate).TotalDays > 30)
                    {
                        licensetype = "freelimited";
                    }
                }

                // Reading stdin runs on a background task so the loop below can stop waiting after
                // a bounded time even if no message ever arrives.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        OpenStandardStreamIn();
                    }
                    catch (Exception er)
                    {
                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(er);
                    }
                });

                // Polls every 200 ms for at most 15 rounds, about 3 seconds, and ends early once
                // commandInput holds non-blank text.
                var counter = 0;
                do
                {
                    System.Threading.Thread.Sleep(200);
                    counter++;

                } while (counter < 15 && string.IsNullOrWhiteSpace(commandInput));

                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Command is - " + commandInput);

                ActionEnum actionenum = ActionEnum.IconClicked;

                Request request = new Request();
                // Any failure here, such as missing input, bad JSON or an unknown action name,
                // falls back to an empty Request and IconClicked, which runs no command.
                // Enum.Parse ignores case, so "changefingerprint" maps to ChangeFingerprint. A
                // numeric string such as "42" yields an undefined value that ExecuteAction sends
                // to its default branch.
                try
                {
                    request = JsonConvert.DeserializeObject<Request>(commandInput);
                    actionenum = (ActionEnum)Enum.Parse(typeof(ActionEnum), request.action, true);
                }
                catch (Exception er)
                {
                    request = new Request();
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Trace(er);

                    actionenum = ActionEnum.IconClicked;
                }

                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Command Input Parameters - " + Environment.NewLine + commandInput);

                bool shouldMakeRequest = false;

                // Runs before the response is built; shouldMakeRequest comes back true only for
                // Firefox when the main application isn't running.
                ExecuteAction(licensetype, actionenum, request, out shouldMakeRequest);

                // Without intercept data for this browser, the method answers with an empty
                // Response and ends the process.
                var uaData = PrivacyCore.PrivacyCore.Instance.InterceptHelper.GetUAIntercept(App.Browser.Value);

                var FinalPlugins = new List<string>();
                var plugins = new List<Plugin>();
                if (uaData != null)
                {
                    var response = new Response();
                    response.tabId = request.tabId;
                    response.windowId = request.windowId;
                    response.Browser = App.Browser.String();
                    // Plugins is a comma-separated ID list. For "3,,7,x" only 3 and 7 parse, and
                    // each is kept only if GetPluginByID finds it.
                    FinalPlugins.AddRange(uaData.Plugins?.Split(',').ToList() ?? new List<string>());
                    foreach (var item in FinalPlugins)
                    {
                        int id;
                        if (!String.IsNullOrEmpty(item) && int.TryParse(item, out id))
                        {
                            var plugin = PrivacyCore.PrivacyCore.Instance.InterceptHelper.GetPluginByID(id);
                            if (plugin != null)
                                plugins.Add(plugin);
                        }

                    }
                    // Reports the effective type, after any 30-day downgrade above.
                    response.LicenseType = licensetype;

                    var nameWithoutExtn = Path.GetFileNameWithoutExtension(MainAppName);
                    // UA and Plugins are filled only while a process named like the main
                    // executable (without extension) is running, and only if the browser's config
                    // flag parses as true. A missing or non-boolean flag leaves UA null and
                    // Plugins as the empty initial list. Standard also needs an allowed license;
                    // other products don't.
                    if (System.Diagnostics.Process.GetProcesses()?.Any(a => a.ProcessName == nameWithoutExtn) == true)
                    {
                        if (App.Product == Products.Standard && AllowedLicense.Contains(licensetype))
                        {
                            bool isEnabled;
                            bool.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(GetBrowserConfigKey(App.Browser.Value).String()), out isEnabled);
                            if (isEnabled)
                            {
                                response.UA = uaData.UserAgent;
                                response.Plugins = plugins;
                            }
                        }
                        else if (App.Product != Products.Standard)
                        {
                            bool isEnabled;
                            bool.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(GetBrowserConfigKey(App.Browser.Value).String()), out isEnabled);
                            if (isEnabled)
                            {
                                response.UA = uaData.UserAgent;
                                response.Plugins = plugins;
                            }
                        }
                    }

                    response.InstalledVersion = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMNonAdminKeyValue("DisplayVersion").String();
                    // Empty when the request had no active URL, which selects the generic category
                    // with zero trackers below.
                    response.Domain = string.IsNullOrWhiteSpace(request?.activeUrl) ? "" : PrivacyCore.Helper.GetDomain.GetDomainFromUrl(request.activeUrl);
                    List<PrivacyCore.Models.Helpers.Trackings> trackers = new List<PrivacyCore.Models.Helpers.Trackings>();
                    if (string.IsNullOrWhiteSpace(response.Domain))
                    {
                        response.Category = "generic";
                        response.TrackingCount = 0;
                    }
                    else
                    {
                        var monthTrackers = PrivacyCore.PrivacyCore.Instance.TrackingHelper.GetTrackersMinutesBefore(30 * 24 * 60); // last 30 days
                        // Matching is a substring test on the lowercased tracker source, so domain
                        // "example.com" also matches a source "cdn.example.com".
                        var tempTrackers = monthTrackers?.Where(t => (t.Source?.ToLower().Contains(response.Domain) == true) || (t.Source?.ToLower().Contains(response.Domain) == true))?.ToList();
                        trackers = tempTrackers ?? trackers;
                        // Category comes from the newest matching tracker; TrackingCount counts
                        // every match in the 30-day window.
                        var CurrentDomainTracker = tempTrackers?.OrderByDescending(o => o.DateTime)?.FirstOrDefault();
                        if (CurrentDomainTracker != null)
                        {
                            response.Category = CurrentDomainTracker.Category;
                            response.TrackingCount = tempTrackers.Count();
                        }
                        else
                        {
                            response.Category = "generic";
                            response.TrackingCount = 0;
                        }
                    }

                    // Only Premium gets top trackers, recent fingerprint changes, the cookie-clear
                    // setting and the default whitelist.
                    if (App.Product == Products.Premium)
                    {
                        DateTime now = DateTime.Now;
                        var monthBeginCurrentMonth = new DateTime(now.Year, now.Month, 1);
                        // The minute count runs from the first of the month to today's midnight.
                        // For example, on the 15th it is 14 × 1440 = 20160, and on the 1st it is
                        // 0.
                        response.TopTrackers = PrivacyCore.PrivacyCore.Instance.TrackingHelper.GetTopTrackers(3, (int)(DateTime.Now.Date - monthBeginCurrentMonth).TotalMinutes);
                        response.FingerprintChanges = PrivacyCore.PrivacyCore.Instance.TrackingHelper.GetLastNObfuscationHistory(10);
                        response.CookieClearConfig = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.ClearDataSelectionSetting).String();
                        response.P_atlst = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_atlst").String();
                        response.DefaultWhitelisted = PrivacyCore.PrivacyCore.Instance.WhitelistHelper.GetDefaultCookieWhitelist();
                    }

                    if (App.Product == Products.Standard)
                    {
                        // Standard matches entries that are the domain followed by "|", or any
                        // entry contained in the active URL; a null whitelist gives false.
                        response.Whitelisted = PrivacyCore.PrivacyCore.Instance.WhitelistHelper.GetCookieWhitelistFromFile()?.Any(a => a.String().StartsWith(response.Domain + "|") || request.activeUrl?.Contains(a) == true) == true;
                    }
                    else
                    {
                        // Matches entries that begin with the domain, with no separator required; an
                        // empty domain matches none by that rule.
                        response.Whitelisted = PrivacyCore.PrivacyCore.Instance.WhitelistHelper.GetCookieWhitelistFromFile()?.Any(a => (response.Domain != "" && a.String().StartsWith(response.Domain)) || request.activeUrl?.Contains(a) == true) == true;
                    }


                    // The key is the literal prefix followed by the browser enum name, e.g.
                    // TrackignDetailsChrome. When the stored value deserializes to null, the
                    // avatar fields, CurrentTrackingID and Trackers keep their defaults.
                    string TrackingDetailsKey = string.Format("TrackignDetails{0}", App.Browser.Value);
                    var obfuscationAvatarDetails = JsonConvert.DeserializeObject<ObfuscationAvatarDetails>(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(TrackingDetailsKey).String());

                    if (obfuscationAvatarDetails != null)
                    {
                        response.AvatarID = obfuscationAvatarDetails.AvatarID;
                        response.AvatarName = obfuscationAvatarDetails.AvatarName;
                        int count = 0;
                        // A missing or non-numeric value leaves CurrentTrackingID at 0.
                        int.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.TrackingAttemptsBlocked_CurrentID).String(), out count);
                        response.CurrentTrackingID = count;

                        // Trackers are sent only to Premium and only when TrackingCount is
                        // positive, ordered by descending Id; otherwise the empty initial list is
                        // serialized.
                        if (response.TrackingCount > 0 && App.Product == Products.Premium)
                        {
                            response.Trackers = trackers?.OrderByDescending(o => o.Id).ToList();
                        }
                    }

                    // The inverse of the license check, so any type not in AllowedLicense,
                    // including an empty one, reports expired.
                    response.TrialExpired = !AllowedLicense.Contains(licensetype);
                    response.DateTime = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue("EpochAtTimerTrackingIDChangedAt");

                    if (App.Product == Products.Standard)
                    {
                        // Convert.ToInt32 turns a null value into 0 but throws on non-numeric
                        // text; that exception reaches the outer catch and the request gets no
                        // reply.
                        response.MinutesLeftForTrackIDChange = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue("NextTrackingIDChangeIn"));
                    }
                    response.ShowNotification = shouldMakeRequest;
                    response.AppVersion = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("app_version").String();
                    response.GUID = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("GUID").String();
                    // Uri.EscapeDataString leaves only ASCII characters, with no quotes or
                    // backslashes, and OpenStandardStreamOut relies on this when it wraps and
                    // measures the text.
                    OpenStandardStreamOut(Uri.EscapeDataString(JsonConvert.SerializeObject(response)));
                }
                else
                {
                    ReturnEmptyAndClose();
                }
            }
            catch (Exception er)
            {
                // Failures are only logged; the constructor then exits without anything written to
                // standard output.
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(er);
            }
        }

        /// <summary>
        /// Sends a default Response, with empty Plugins and Trackers lists and other fields at
        /// their defaults, then kills the current process.
        /// </summary>
        public void ReturnEmptyAndClose()
        {
            try
            {
                OpenStandardStreamOut(Uri.EscapeDataString(JsonConvert.SerializeObject(new Response())));
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception er)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(er);
            }
        }

        /// <summary>
        /// Maps a browser to the config key whose boolean value enables user-agent and plugin data;
        /// any other browser gets an empty key.
        /// </summary>
        private string GetBrowserConfigKey(Browsers browser)
        {
            try
            {
                switch (browser)
                {
                    case Browsers.Chrome:
                        return "GlobalFGChangesCH";
                    case Browsers.Firefox:
                        return "GlobalFGChangesFF";
                    case Browsers.Opera:
                        return "GlobalFGChangesOPERA";
                    default:
                        return "";
                }
            }
            catch (Exception er)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(er);
                return "";
            }
        }

        /// <summary>
        /// Turns an action into a command-line string for the main application, subject to product
        /// and license checks, then delivers it. A blank command means nothing is sent, and Premium
        /// whitelist changes are made directly here instead.
        /// </summary>
        private void ExecuteAction(string licenseType, ActionEnum action, Request request, out bool showNotification)
        {
            showNotification = false;
            try
            {
                var commandToRun = string.Empty;
                switch (action)
                {
                    case ActionEnum.OpenTrackOFF:
                    case ActionEnum.OpenAntiTrack:
                        {
                            commandToRun = "-action=getappinfront";
                            break;
                        }
                    case ActionEnum.ViewAllTrackers:
                        {
                            commandToRun = "-action=destination -destination=reportstrackingactivity";
                            break;
                        }
                    case ActionEnum.ViewAllFingerprintChanges:
                        {
                            commandToRun = "-action=destination -destination=reportsfingerprintchanges";
                            break;
                        }
                    case ActionEnum.OpenTrackOFFSettings:
                        {
                            commandToRun = "-action=destination -destination=settings";
                            break;
                        }
                    case ActionEnum.ChangeFingerprint:
                        {
                            // Premium always qualifies; other products need an allowed license.
                            // The browser named in the request picks the command, and anything
                            // other than firefox or opera, including null, is treated as Chrome.
                            if (App.Product == Products.Premium || AllowedLicense.Contains(licenseType))
                            {
                                var commandKey = "changechromefp";
                                if (request?.browser == "firefox")
                                {
                                    commandKey = "changefirefoxfp";
                                }
                                else if (request?.browser == "opera")
                                {
                                    commandKey = "changeoperafp";
                                }

                                commandToRun = "-action=" + commandKey;
                            }
                            break;
                        }
                    case ActionEnum.TurnOnProtection:
                        {
                            if (App.Product == Products.Premium || AllowedLicense.Contains(licenseType))
                            {
                                var commandKey = "switchchromeon";
                                if (request?.browser == "firefox")
                                {
                                    commandKey = "switchfirefoxon";
                                }
                                else if (request?.browser == "opera")
                                {
                                    commandKey = "switchoperaon";
                                }

                                commandToRun = "-action=" + commandKey;
                            }
                            break;
                        }
                    case ActionEnum.AddCookieWhitelist:
                        {
                            if (App.Product == Products.Premium)
                            {
                                bool islocked;
                                // Premium edits the cookie whitelist in-process and leaves
                                // commandToRun blank, so no command is sent.
                                PrivacyCore.PrivacyCore.Instance.WhitelistHelper.AddCookieWhitelistEntryWithoutTimestamp(PrivacyCore.Helper.GetDomain.GetDomainFromUrl(request.activeUrl), out islocked);
                            }
                            else
                            {

                                if (AllowedLicense.Contains(licenseType))
                                {
                                    var domain = PrivacyCore.Helper.GetDomain.GetDomainFromUrl(request.activeUrl);
                                    // The domain is appended to a command line, so it must be one
                                    // token. For example, "a.com x" is rejected and nothing runs,
                                    // while an empty domain passes.
                                    if (IsSingleArgument(domain))
                                    {
                                        commandToRun = "-action=addcookiewhitelist -addcookiewhitelist=" + domain;
                                    }
                                }
                            }
                            break;
                        }
                    case ActionEnum.RemoveCookieWhitelist:
                        {
                            if (App.Product == Products.Premium)
                            {
                                bool islocked;
                                PrivacyCore.PrivacyCore.Instance.WhitelistHelper.DeleteCookieWhitelistEntry(PrivacyCore.Helper.GetDomain.GetDomainFromUrl(request.activeUrl), out islocked);
                            }
                            else
                            {
                                if (AllowedLicense.Contains(licenseType))
                                {
                                    var domain = PrivacyCore.Helper.GetDomain.GetDomainFromUrl(request.activeUrl);
                                    if (IsSingleArgument(domain))
                                    {
                                        commandToRun = "-action=removecookiewhitelist -removecookiewhitelist=" + domain;
                                    }
                                }
                            }
                            break;
                        }
                    case ActionEnum.ClearSelectedData:
                        {
                            if (App.Product == Products.Premium || AllowedLicense.Contains(licenseType))
                            {
                                var commandKey = "clearchromedata";
                                if (request?.browser == "firefox")
                                {
                                    commandKey = "clearfirefoxdata";
                                }
                                else if (request?.browser == "opera")
                                {
                                    commandKey = "clearoperadata";
                                }
                                if (IsSingleArgument(request.cookieclearconfig))
                                {
                                    // Example: Chrome with config "1,3" gives
                                    // "-action=clearchromedata -clearchromedata=1,3"; a config
                                    // containing spaces or quotes sends nothing.
                                    commandToRun = "-action=" + commandKey + " -" + commandKey + "=" + request.cookieclearconfig;
                                }
                            }
                            break;
                        }
                    case ActionEnum.IconClicked:
                        {
                            break;
                        }
                    default:
                        // Undefined action values, such as one parsed from a numeric string, bring
                        // the main application to the front.
                        commandToRun = "-action=getappinfront";
                        break;
                }

                if (!string.IsNullOrWhiteSpace(commandToRun))
                {
                    // A running application gets the command through the shared config and a named
                    // event. Otherwise the application is started with the command as arguments,
                    // except on Firefox, where only the notification flag is set.
                    var isAppRunning = PrivacyCore.PrivacyCore.Instance.CommonHelper.IsApplicationRunning("");

                    if (isAppRunning)
                    {
                        ExecuteRaiseEventListner(commandToRun);
                    }
                    else
                    {
                        if (App.Browser == Browsers.Firefox)
                        {
                            showNotification = true;
                        }
                        else
                        {
                            ExecuteCommandWithApp(commandToRun);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(er);
            }
        }

        /// <summary>
        /// True for null or empty text, or for text with no whitespace or double quote;
        /// "example.com" passes, while "a b" and a"b don't.
        /// </summary>
        private static bool IsSingleArgument(string value)
        {
            return string.IsNullOrEmpty(value) || !value.Any(c => char.IsWhiteSpace(c) || c == '"');
        }

        /// <summary>
        /// Writes the command to the CommandArgs config key first, then sets a named event for the
        /// product's listener, so the waiting side finds the command already stored. The
        /// EventWaitHandle constructor opens the event if it exists or creates it, and products
        /// other than Standard and Premium only store the command.
        /// </summary>
        private void ExecuteRaiseEventListner(string command)
        {
            try
            {
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.CommandArgs, command);

                var listenerService = string.Empty;
                if (App.Product == Products.Standard)
                {
                    listenerService = "TO-GLOBAL_TrackOFFDataListener";
                }
                else if (App.Product == Products.Premium)
                {
                    listenerService = "ATP-GLOBAL_VelrarenAntiTrackDataListener";
                }

                if (!string.IsNullOrWhiteSpace(listenerService))
                {
                    EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, listenerService);
                    ewh.Set();
                }
            }
            catch (Exception er)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(er);
            }
        }

        private void ExecuteCommandWithApp(string command)
        {
            try
            {
                // The install folder comes from the registry and may be quoted; a missing folder
                // or executable ends the method without doing anything.
                var app_location = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMNonAdminKeyValue("InstallLocation").String();

                app_location = string.IsNullOrEmpty(app_location) ? string.Empty : app_location.Trim('"');

                if (Directory.Exists(app_location))
                {
                    string appPath = app_location + "\\" + MainAppName;

                    if (File.Exists(appPath))
                    {
                        // Starts the main executable with the command string as its argument line.
                        System.Diagnostics.Process.Start(appPath, command);
                    }
                }
            }
            catch (Exception er)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(er);
            }
        }


        /// <summary>
        /// Reads one native-messaging message, a 4-byte little-endian length followed by that many
        /// bytes, and stores it in commandInput for the polling loop.
        /// </summary>
        private static string OpenStandardStreamIn()
        {
            try
            {
                Stream stdin = Console.OpenStandardInput();
                // If standard input is already closed, each ReadByte returns -1 and the length
                // becomes -1. Allocating the buffer then throws, and the catch returns "" with
                // commandInput still empty.
                int length = stdin.ReadByte();
                length |= stdin.ReadByte() << 8;
                length |= stdin.ReadByte() << 16;
                length |= stdin.ReadByte() << 24;

                byte[] buffer = new byte[length];
                int read = 0;
                // Read may return fewer bytes than asked, so it loops until the declared length is
                // filled or the stream ends.
                while (read < length)
                {
                    int count = stdin.Read(buffer, read, length - read);
                    if (count <= 0)
                        break;
                    read += count;
                }
                // The extension sends the JSON as UTF-8.
                string input = System.Text.Encoding.UTF8.GetString(buffer, 0, length);
                commandInput = input;
                return input;
            }
            catch (Exception er)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(er);
                return "";
            }
        }

        /// <summary>
        /// Writes one reply in native-messaging form: the 4-byte little-endian length of the text,
        /// then the text, a JSON object carrying the escaped data in its text field.
        /// </summary>
        private static void OpenStandardStreamOut(string stringData)
        {
            try
            {
                string output = "{\"text\":\"" + stringData + "\"}";
                // Length counts characters, and every character here is ASCII since callers pass
                // Uri.EscapeDataString output. Example: a 300-character output is prefixed with
                // bytes 0x2C, 0x01, 0x00, 0x00.
                int bytecount = output.Length;
                Stream stdout = Console.OpenStandardOutput();

                // These bit-manipulations set a 32-bit integer into disparate bytes for the
                // Native Messaging standard.
                stdout.WriteByte(Convert.ToByte(bytecount & 0xFF));
                stdout.WriteByte(Convert.ToByte((bytecount >> 8) & 0xFF));
                stdout.WriteByte(Convert.ToByte((bytecount >> 16) & 0xFF));
                stdout.WriteByte(Convert.ToByte((bytecount >> 24) & 0xFF));
                Console.Write(output);
            }
            catch (Exception er)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(er);
            }
        }
    }
}
