/*
 * Static helpers for the installer: registry checks and silent setup runs for prerequisite
 * software, language lookup, and background web calls that report feedback, install events and
 * pixel conversions to servers taken from PrivacyCore or App. Every method catches its own
 * exceptions and passes them to WriteException, which appends to instErrorLog.txt under the given
 * path and swallows its own failures, so no helper throws to its caller. The network helpers start
 * a task and return at once. InstallEllaLioAPICallout_V2 also keeps a queue of unsent events in
 * the HKCU value named by Pending. A caller can replay an entry by passing isPending true and the
 * entry's epochTime.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using PrivacyCore;
using PrivacyCore.Helper;

namespace AppInstaller.Helper
{
    public static class Helper
    {
        #region Public Property
        public const string Install = "install";
        public const string UnInstall = "uninstall";
        /// <summary>
        /// Name of the HKCU value that holds the queue of unsent V2 events. Each entry has the form
        /// eventType-licenseType-epoch and ends with '~'.
        /// </summary>
        public static readonly string Pending = "V2APIPending";
        #endregion

        #region Private Variable Declared
        /// <summary>
        /// Endpoint that InstallEllaLioAPICallout_V2 posts to.
        /// </summary>
        private static string EllaLioAPI_V2_URL => PrivacyCore.PrivacyCore.Instance.GetServerUrl() + "/api/v2/freemium";
        #endregion

        #region Public/Private Function

        /// <summary>
        /// Reports whether a prerequisite is present by checking for a registry key under
        /// HKEY_LOCAL_MACHINE, opened through OpenRemoteBaseKey with this machine's own name. The
        /// exact, case-sensitive name "SqlCE" selects the SQL Server Compact 4.0 ENU key, and every
        /// other name selects the Installer Dependencies key. A missing key gives false. Any
        /// failure to open the hive also gives false and is logged.
        /// </summary>
        public static bool CheckSoftwaresInstall(string softwareName)
        {
            try
            {
                using (var machineRoot = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Environment.MachineName))
                using (var installPath = (softwareName == "SqlCE") ? machineRoot.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server Compact Edition\v4.0\ENU") : machineRoot.OpenSubKey(@"SOFTWARE\Classes\Installer\Dependencies\{e2803110-78b3-4664-a479-3611a381656a}"))
                    return installPath != null;
            }
            catch (Exception ex)
            {
                WriteException(ex, "CheckSoftwaresInstall", App.TempPath);
                return false;
            }
        }

        /// <summary>
        /// Runs a setup program silently through cmd.exe /c and waits for cmd to exit. The program
        /// is expected in the SWFT subfolder of softwareFilePath. For example, C:\Setup and a.exe
        /// give the arguments /c "C:\Setup\SWFT\a.exe" /q, and SqlCE adds /i before /q. Failures
        /// are only logged, so a caller can learn the outcome only by checking again, for example
        /// with CheckSoftwaresInstall.
        /// </summary>
        public static void InstallSoftwares(string softwareName, string softwareFilePath, string setupName)
        {
            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.CreateNoWindow = true;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Shell execution must be off for standard output and error to be redirected.
                processInfo.UseShellExecute = false;
                if (softwareName == "SqlCE")
                {
                    processInfo.Arguments = "/c \"" + softwareFilePath + "\\SWFT\\" + setupName + "\" /i /q";

                }
                else
                {
                    processInfo.Arguments = "/c \"" + softwareFilePath + "\\SWFT\\" + setupName + "\" /q";
                }
                processInfo.FileName = "cmd.exe";
                processInfo.RedirectStandardError = processInfo.RedirectStandardOutput = true;
                using (Process exeProcess = Process.Start(processInfo))
                {
                    // The redirected output is drained, so a full pipe cannot stall the installer.
                    exeProcess.BeginOutputReadLine();
                    exeProcess.BeginErrorReadLine();
                    if (!exeProcess.HasExited)
                    {
                        exeProcess.CloseMainWindow();
                    }
                    // Blocks the calling thread until cmd.exe exits.
                    exeProcess.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                WriteException(ex, "InstallSoftwares", App.TempPath);
            }
        }

        /// <summary>
        /// Resolves the UI language code in three steps: the code PrivacyCore has stored, then the
        /// machine's language when that is 0, then the English enum value when both are 0. Zero
        /// means "not set". A nonzero code is returned as is, without checking it against the
        /// Language enum. An exception at any step also yields English.
        /// </summary>
        public static int GetDefaultLanguageCode()
        {
            int defaultCode = (int)PrivacyCore.Models.Enum.Language.English;
            try
            {
                int langCode = PrivacyCore.PrivacyCore.Instance.GetLanguageCode();
                if (langCode == 0) langCode = PrivacyCore.PrivacyCore.Instance.CheckMachineLanguage();
                if (langCode == 0) langCode = defaultCode;
                return langCode;
            }
            catch (Exception ex)
            {
                WriteException(ex, "GetLanguageCode", App.TempPath);
                return defaultCode;
            }
        }

        /// <summary>
        /// Posts user feedback on a background task and returns at once, so the caller gets no
        /// result. Nothing is sent when there is no internet connection or when the feedback is
        /// null, empty or whitespace, and such feedback is not queued. The analytics event built
        /// from screenName and the event arguments is sent only for a reply of "feedback added" or
        /// "200", compared after trimming and lowercasing.
        /// </summary>
        public static void SendFeedback(string feedback, string screenName, string eventCategory, string eventAction, string eventLabel)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        string apiurl = PrivacyCore.PrivacyCore.Instance.GetServerUrl() + "/api/v2/feedback";
                        if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                            return;

                        if (!string.IsNullOrWhiteSpace(feedback))
                        {
                            // The lambda replaces the captured feedback parameter with its escaped
                            // form. The string registry values are escaped the same way before
                            // they are joined into the form body.
                            feedback = feedback.ToEscapeDataString();
                            string guid = System.Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("GUID")).ToEscapeDataString();
                            string licenceType = System.Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("LicenseType")).ToEscapeDataString();
                            string appVersion = System.Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("app_version")).ToEscapeDataString();
                            //Adding Metrics to feedback
                            int.TryParse(System.Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookies")), out int totalCookiesCount);
                            // Metrics that are missing or are not integers are sent as 0, because
                            // a failed TryParse leaves its output at 0.
                            int.TryParse(System.Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("PrivacyScore")), out int privacyScore);
                            int.TryParse(System.Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TrackingAttemptsBlocked")), out int trackingAttBlocked);
                            // Unlike the other values, which come from HKCU, build_version is read
                            // from the HKLM DisplayVersion value.
                            string build_version = System.Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("DisplayVersion")).ToEscapeDataString();
                            // Example with feedback "slow" and metrics 10, 50 and 3:
                            // guid=...&app_version=...&source=ReInstall&data=slow&LicenseType=...&build_version=...&TotalCookies=10&PrivacyScore=50&TrackingAttemptsBlocked=3.
                            // The source is always ReInstall.
                            string UploadData = "guid=" + guid + "&app_version=" + appVersion + "&source=ReInstall&data=" + feedback + "&LicenseType=" + licenceType + string.Format("&build_version={0}&TotalCookies={1}&PrivacyScore={2}", build_version, totalCookiesCount, privacyScore) + string.Format("&TrackingAttemptsBlocked={0}", trackingAttBlocked);

                            string apiResponse = string.Empty;
                            using (var WB = new WebClient())
                            {
                                WB.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                                // UploadString sends a POST and throws on an HTTP error status or
                                // a network failure. The inner catch logs that failure, and the
                                // feedback is not retried.
                                apiResponse = WB.UploadString(apiurl, UploadData);
                                if (apiResponse?.ToLower().Trim() == "feedback added" || apiResponse?.ToLower().Trim() == "200")
                                {
                                    PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName, eventCategory, eventAction, eventLabel, string.Empty, new System.Collections.Generic.Dictionary<string, string>(), App.isProduction,
                                        App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));
                                }
                            }
                        }




                    }
                    catch (Exception ex)
                    {
                        WriteException(ex, "Task - SendFeedback", App.TempPath);
                    }
                });
            }
            catch (Exception ex)
            {
                // This outer catch covers only starting the task. Failures inside the task are
                // logged under the same name by the inner catch.
                WriteException(ex, "Task - SendFeedback", App.TempPath);
            }

        }

        /// <summary>
        /// Appends a block to instErrorLog.txt in installPath. The block holds the time from
        /// App.currentDatetime, the function name, the exception and inner exception messages and
        /// both stack traces, and ends with a dashed line. The file is created only when the folder
        /// exists; otherwise the append fails and the entry is lost. Both try blocks swallow every
        /// exception, so this method never throws and the catch blocks here can call it without
        /// further guarding.
        /// </summary>
        public static void WriteException(Exception ex, string functionName, string installPath)
        {
            try
            {

                // For example, installPath C:\Temp gives C:\Temp\instErrorLog.txt.
                string exceptionFilePath = installPath + "\\instErrorLog.txt";
                if (Directory.Exists(installPath))
                {
                    if (!File.Exists(exceptionFilePath))
                        File.Create(exceptionFilePath).Dispose();
                }
                var exceptionMessage = new StringBuilder();

                try
                {
                    exceptionMessage.Append("Date -:" + App.currentDatetime.ToString());
                    exceptionMessage.Append(Environment.NewLine);
                    exceptionMessage.Append("Function Name -:" + functionName);
                    exceptionMessage.Append(Environment.NewLine);
                    exceptionMessage.Append("Exception -:" + ex.Message);
                    exceptionMessage.Append(Environment.NewLine);
                    // When there is no inner exception these lines are written with empty values,
                    // because concatenating a null string adds nothing.
                    exceptionMessage.Append("Inner Exception -:" + Convert.ToString(ex.InnerException?.Message));
                    exceptionMessage.Append(Environment.NewLine);
                    exceptionMessage.Append("Exceptin Stack Trace -:" + Convert.ToString(ex.StackTrace));
                    exceptionMessage.Append(Environment.NewLine);
                    exceptionMessage.Append("InnerException Stack Trace -:" + Convert.ToString(ex.InnerException?.StackTrace));
                    exceptionMessage.Append(Environment.NewLine);
                    exceptionMessage.Append("--------------------------------------------------------------");
                    exceptionMessage.Append(Environment.NewLine);

                    File.AppendAllText(exceptionFilePath, exceptionMessage.ToString());
                }
                catch (Exception)
                {
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reports an install event to the V2 endpoint on a background task, and queues it in the
        /// Pending registry value when it cannot be delivered. A first attempt passes isPending
        /// false and no epochTime. A replay passes isPending true and the entry's epochTime, which
        /// is sent as datetime and, on success, used to remove the entry. Replays are never queued
        /// again, so a failed replay leaves its entry where it is. When App.HKCU is null or has no
        /// values, nothing is sent and nothing is queued.
        /// </summary>
        public static void InstallEllaLioAPICallout_V2(string eventType, string _licenseState = null, double? epochTime = null, Boolean isPending = false)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // The license type is _licenseState trimmed, else the HKCU LicenseType
                        // value, else "Unlicensed". For example, a null _licenseState and an empty
                        // registry value give "Unlicensed".
                        string licenseType = string.IsNullOrWhiteSpace(_licenseState) ? Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("LicenseType")) : _licenseState.Trim();
                        licenseType = string.IsNullOrEmpty(licenseType) ? "Unlicensed" : licenseType;
                        // Queue entries keep the type as it came in, so a retry passes it back and
                        // its entry is found again.
                        string queuedLicenseType = licenseType;
                        // The queue is read once here. Every later save writes this snapshot, plus
                        // or minus this call's entry.
                        string pending = Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue(Helper.Pending));
                        if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                        {
                            if (!isPending)
                            {
                                // Example: eventType install, license Trial and epoch 1234 append
                                // install-Trial-1234~. A replay is not queued again here because
                                // its entry is still stored.
                                pending += string.Format("{0}-{1}-{2}~", eventType, licenseType, App.currentDatetime.LocalToEpochNoNull());
                                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue(Helper.Pending, pending);
                            }
                            return;
                        }

                        try
                        {
                            if (App.HKCU != null && App.HKCU.ValueCount > 0)
                            {
                                var userEmail = PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("UserEmail").String();
                                userEmail = string.IsNullOrWhiteSpace(userEmail) ? string.Empty : userEmail.ToEscapeDataString();
                                string guid = Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("GUID"));
                                // "disabled" in any letter case is reported as FreeLimited in the
                                // request.
                                if (!string.IsNullOrWhiteSpace(licenseType) && licenseType.ToLower() == "disabled")
                                    licenseType = "FreeLimited";
                                // Escaping comes after the "disabled" mapping, so the mapping
                                // compares the raw text. queuedLicenseType keeps the value
                                // unmapped and unescaped.
                                licenseType = licenseType.ToEscapeDataString();
                                string appVersionTemp = Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("app_version"));
                                // An empty app_version registry value falls back to
                                // App.appVersion.
                                appVersionTemp = string.IsNullOrWhiteSpace(appVersionTemp) ? App.appVersion : appVersionTemp;
                                int.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("PrivacyScore")), out int privacyScore);
                                var privacyScoreString = string.Format("{0}", privacyScore).ToEscapeDataString();
                                // fpChangesLeft and cookiesLeftToClear are always sent as 0, and
                                // toast is always sent as -1.
                                var fpChangesCount = "0";
                                var cookieRemovedCount = "0";
                                int.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TrackingAttemptsBlocked")), out int trackingAttemptsBlocked);
                                var trackingAttemptsString = string.Format("{0}", trackingAttemptsBlocked).ToEscapeDataString();
                                int.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookies")), out int cookiesCount);
                                var totalCookiesString = string.Format("{0}", cookiesCount).ToEscapeDataString();
                                // A missing value, or text other than "true" or "false" in any
                                // case, parses as false and is sent as 0. True is sent as 1.
                                bool.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsFreemiumAvailable")), out bool isFreemiumAvailable);
                                bool.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsEliteAvailable")), out bool isEliteAvailable);
                                var isFreemiumString = isFreemiumAvailable ? "1" : "0";
                                var isEliteString = isEliteAvailable ? "1" : "0";
                                string activationKey = Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("ActivationKey"));
                                activationKey = string.IsNullOrWhiteSpace(activationKey) ? string.Empty : activationKey;
                                var BuildVersionValue = App.LatestAppVersion.ToEscapeDataString();
                                var InstalledLanguageValue = Convert.ToString(App.languageDictionary["LanguageCode"]).ToEscapeDataString();
                                var OperatingSystemValue = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetOSInfo().ToEscapeDataString();
                                var urlData = string.Empty;
                                // The literal text "null" also counts as no key. The key is sent
                                // unescaped, as are guid and eventType.
                                if (!string.IsNullOrWhiteSpace(activationKey) && activationKey != "null")
                                {
                                    urlData = $"GUID={guid}&LicenseState={licenseType}&app_version={appVersionTemp}&email={userEmail}&toast=-1&privacyScore={privacyScoreString}&fpChangesLeft={fpChangesCount}" +
                                                        $"&cookiesLeftToClear={cookieRemovedCount}" +
                                                        $"&trackingAttemptsBlocked={trackingAttemptsString}&totalCookies={totalCookiesString}" +
                                                        $"&build_version={BuildVersionValue}&is_freemium={isFreemiumString}&is_elite={isEliteString}&installed_language={InstalledLanguageValue}&operating_system={OperatingSystemValue}&EventType={eventType}&ActivationKey={activationKey}";
                                }
                                else // when no activation key available do not send activationKey parameter
                                {
                                    urlData = $"GUID={guid}&LicenseState={licenseType}&app_version={appVersionTemp}&email={userEmail}&toast=-1&privacyScore={privacyScoreString}&fpChangesLeft={fpChangesCount}" +
                                                      $"&cookiesLeftToClear={cookieRemovedCount}" +
                                                      $"&trackingAttemptsBlocked={trackingAttemptsString}&totalCookies={totalCookiesString}" +
                                                      $"&build_version={BuildVersionValue}&is_freemium={isFreemiumString}&is_elite={isEliteString}&installed_language={InstalledLanguageValue}&operating_system={OperatingSystemValue}&EventType={eventType}";
                                }

                                // epochTime is formatted with the default double format. On
                                // success that text must equal the one stored in the queue entry,
                                // or the entry is not removed. For example, 1234.0 formats as 1234
                                // and matches install-Trial-1234~.
                                if (epochTime.HasValue)
                                    urlData += $"&datetime={epochTime}";
                                string apiResponse = "";
                                using (var WB = new WebClient())
                                {
                                    WB.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                                    // An error status or a lost connection throws a WebException.
                                    // The catch below logs it and queues the event as it would for
                                    // a bad reply.
                                    apiResponse = WB.UploadString(Helper.EllaLioAPI_V2_URL, urlData);
                                    // Only "success" or "200", after trimming and lowercasing,
                                    // counts as delivered. Any other reply queues a first attempt.
                                    if (apiResponse?.ToLower().Trim() == "success" || apiResponse?.ToLower().Trim() == "200")
                                    {
                                        if (epochTime.HasValue)
                                        {
                                            string removedValues = $"{eventType}-{queuedLicenseType}-{epochTime}~";
                                            // Replace removes every identical entry, so duplicates
                                            // with the same event, license and time are cleared
                                            // together.
                                            pending = pending.Replace(removedValues, "");
                                            pending = string.IsNullOrWhiteSpace(pending) ? string.Empty : pending.Trim();
                                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue(Helper.Pending, pending);
                                        }
                                    }
                                    else
                                    {
                                        if (!isPending)
                                        {
                                            pending += string.Format("{0}-{1}-{2}~", eventType, queuedLicenseType, App.currentDatetime.LocalToEpochNoNull());
                                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue(Helper.Pending, pending);
                                        }
                                    }
                                } //End of using WB
                            }

                        }
                        catch (Exception ex)
                        {
                            Helper.WriteException(ex, "InstallEllaLioAPICallout_V2", App.TempPath);
                            //OfflineLicense
                            if (!isPending)
                            {
                                pending += string.Format("{0}-{1}-{2}~", eventType, queuedLicenseType, App.currentDatetime.LocalToEpochNoNull());
                                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue(Helper.Pending, pending);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures outside the request block, such as reading the queue or
                        // checking the connection. These failures are logged but not queued.
                        Helper.WriteException(ex, "InstallEllaLioAPICallout_V2", App.TempPath);
                    }
                });
            }
            catch (Exception ex)
            {
                Helper.WriteException(ex, "InstallEllaLioAPICallout_V2", App.TempPath);
            }
        }

        /// <summary>
        /// Runs only when appVersion contains "landeLin" and PixelUrl is set. Fire-and-forget, with
        /// no queue and no retry.
        /// </summary>
        public static void SubmitPixelUrl(string eventType)
        {
            try
            {
                // The appVersion check runs on the calling thread before the task starts. PixelUrl
                // is checked inside the task.
                if (!string.IsNullOrWhiteSpace(App.appVersion) && App.appVersion.Contains("landeLin"))
                {
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(App.PixelUrl))
                            {
                                if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                                {
                                    // The thrown exception is logged by the outer catch under
                                    // "SubmitPixelUrl - geturl", and the event is dropped.
                                    throw new Exception("No internet connection.");
                                }
                                try
                                {
                                    // The event type is appended unescaped as a query suffix, so
                                    // PixelUrl must already contain a query for the & to join it.
                                    // For example, ...?id=5 with install gives
                                    // ...?id=5&conv_type=install. The POST carries no body.
                                    var urlData = $"&conv_type={eventType}";
                                    string responseString = "";
                                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(App.PixelUrl + urlData);
                                    request.Method = "POST";
                                    request.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                                    // GetResponse throws on an error status. Like a bad reply,
                                    // that failure is logged and not retried.
                                    HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse();
                                    using (StreamReader responseStream = new StreamReader(httpResponse.GetResponseStream()))
                                    {
                                        responseString = responseStream.ReadToEnd();
                                        // Only "ok" or "200" counts as accepted. Any other reply
                                        // is logged with its text.
                                        if (responseString?.ToLower().Trim() == "ok" || responseString?.ToLower().Trim() == "200")
                                        {

                                        }
                                        else
                                        {
                                            Helper.WriteException(new Exception("Bad response from Pixel URL: " + responseString), "SubmitPixelUrl", App.TempPath);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Helper.WriteException(ex, "SubmitPixelUrl - response", App.TempPath);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Helper.WriteException(ex, "SubmitPixelUrl - geturl", App.TempPath);
                        }
                    });
                }

            }
            catch (Exception ex)
            {
                Helper.WriteException(ex, "SubmitPixelUrl", App.TempPath);
            }
        }

        /// <summary>
        /// Extension that capitalizes the first letter of each word using the current thread's
        /// culture, so "hello world" becomes "Hello World". Words written wholly in upper case stay
        /// as they are. A null text makes TextInfo throw; the exception is logged and null is
        /// returned.
        /// </summary>
        public static string ToTitleCase(this string text)
        {
            try
            {
                var textInfo = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo;
                return textInfo.ToTitleCase(text);
            }
            catch (Exception ex)
            {
                WriteException(ex, "ToTitleCase", App.TempPath);
                return text;
            }
        }

        #endregion
    }
}
