/*
 * Reports install and uninstall events, pixel conversions and uninstall feedback to remote
 * endpoints as form-encoded POSTs. Each public method starts its work with Task.Factory.StartNew
 * and returns at once. Each request reads its values from the registry through PrivacyCore's
 * RegistryHelper and escapes them one by one before joining them into the body.
 * InstallEllaLioAPICallout_V2 keeps event reports that could not be delivered in the registry
 * value named by Pending, as "eventType-licenseState-epoch~" entries. A later call that passes an
 * entry's epochTime resends it and, on success, cuts it out of that value. Errors go to
 * App.UpdateMessageFromException instead of reaching the caller.
 */
using System;
using System.Threading.Tasks;

namespace AppUninstaller.Helper
{
    public static class Helper
    {
        /// <summary>
        /// An expression-bodied property, so the server URL is looked up again on every send rather
        /// than fixed when the class loads.
        /// </summary>
        private static string EllaLioAPI_V2_URL => PrivacyCore.PrivacyCore.Instance.GetServerUrl() + "/api/v2/freemium";
        /// <summary>
        /// Registry value name, not the queue itself; the queue text is stored under this name as
        /// entries that each end in '~'.
        /// </summary>
        public static readonly string Pending = "V2APIPending";

        /// <summary>
        /// Event type values; only Install changes the body, by leaving the email field empty.
        /// </summary>
        public const string Install = "install";
        public const string UnInstall = "uninstall";

        /// <summary>
        /// Returns at once; the POST runs on a pool task. A non-blank _licenseState overrides the
        /// registry's LicenseType. epochTime is posted as datetime and is used to find the queue
        /// entry to remove. isPending stops a failed resend from appending a second copy of the
        /// entry it came from.
        /// </summary>
        public static void InstallEllaLioAPICallout_V2(string eventType, string _licenseState = null, double? epochTime = null, bool isPending = false)
        {
            try
            {
                // Becomes the posted form: "disabled" is mapped to FreeLimited and the value is
                // escaped. For that reason it is not used to build queue entries after those
                // steps.
                string licenseState = string.Empty;
                // The state as it came in: queue entries keep it, so a retry passes it back and
                // its entry is found again.
                string queuedLicenseState = string.Empty;
                // The queue text as read from the registry at send time; every append or removal
                // below writes this whole string back over the stored value.
                string pending = string.Empty;

                // A local function, so the task shares the arguments and the three locals above
                // through the closure.
                void sendEllaLioAPIRequest()
                {
                    try
                    {
                        string activationKey;

                        // Only a passed-in state is trimmed; the registry value is used as read.
                        licenseState = string.IsNullOrWhiteSpace(_licenseState) ? Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("LicenseType")) : _licenseState.Trim();
                        queuedLicenseState = licenseState;

                        // Read before the connectivity check so the offline branch can append to
                        // it.
                        pending = Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue(Helper.Pending));
                        if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                        {
                            // Offline: queue the event with the current time and post nothing. For
                            // example, an uninstall with state S at epoch value E appends
                            // "uninstall-S-E~".
                            if (!isPending)
                            {
                                pending += $"{eventType}-{licenseState}-{PrivacyCore.Helper.Extensions.LocalToEpochNoNull(DateTime.Now)}~";
                                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue(Helper.Pending, pending);
                            }
                            return;
                        }
                        String postResult = "";
                        // Posts only when App.HKCU exists and holds at least one value. Otherwise
                        // nothing is sent or queued, and the event is dropped silently.
                        if (App.HKCU != null && App.HKCU.ValueCount > 0)
                        {
                            String email = string.Empty;
                            if (eventType != Install)
                            {
                                email = Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("UserEmail"));
                                email = PrivacyCore.Helper.Extensions.ToEscapeDataString(email);
                            }

                            String guid = PrivacyCore.Helper.Extensions.ToEscapeDataString(Convert.ToString(
                                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("GUID")));
                            // "disabled" in any letter case is posted as FreeLimited, while
                            // queuedLicenseState keeps the original text.
                            if (!String.IsNullOrWhiteSpace(licenseState) && licenseState.ToLower() == "disabled")
                                licenseState = "FreeLimited";

                            licenseState = PrivacyCore.Helper.Extensions.ToEscapeDataString(licenseState);

                            String app_version = PrivacyCore.Helper.Extensions.ToEscapeDataString(Convert.ToString(
                                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("app_version")));

                            // TryParse leaves 0 on missing or non-numeric values, so each counter
                            // below posts 0 in that case.
                            int.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("PrivacyScore")), out int privacyScoreValue);

                            string privacyScore = PrivacyCore.Helper.Extensions.ToEscapeDataString($"{privacyScoreValue}");

                            // These two fields are always posted as the fixed value 0.
                            string fpChangesLeft = "0";

                            string cookiesLeftToClear = "0";

                            int.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TrackingAttemptsBlocked")), out int trackingAttemptsBlockedValue);
                            string trackingAttemptsBlocked = PrivacyCore.Helper.Extensions.ToEscapeDataString($"{trackingAttemptsBlockedValue}");

                            int.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookies")), out int totalCookiesValue);
                            string totalCookies = PrivacyCore.Helper.Extensions.ToEscapeDataString($"{totalCookiesValue}");

                            // Missing or unparsable flags parse as false, so they post as "0".
                            bool.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsFreemiumAvailable")), out bool isFreemiumAvailable);
                            bool.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsEliteAvailable")), out bool isEliteAvailable);

                            string isFreemium = isFreemiumAvailable ? "1" : "0";
                            string isElite = isEliteAvailable ? "1" : "0";


                            activationKey = Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("ActivationKey"));
                            activationKey = PrivacyCore.Helper.Extensions.ToEscapeDataString(activationKey);
                            // A blank escaped key becomes empty, which selects the body without
                            // ActivationKey below.
                            activationKey = string.IsNullOrWhiteSpace(activationKey) ? string.Empty : activationKey;

                            // Read from HKLM, unlike the other fields here, which come from HKCU.
                            string build_version = PrivacyCore.Helper.Extensions.ToEscapeDataString(Convert.ToString(
                                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("DisplayVersion")));

                            // An exception thrown here or anywhere else in this block reaches the
                            // catch below and queues the event.
                            string installed_language = PrivacyCore.Helper.Extensions.ToEscapeDataString(
                                Convert.ToString(App.languageDictionary["LanguageCode"]));

                            var commonHelper = PrivacyCore.PrivacyCore.Instance?.CommonHelper;
                            // With no CommonHelper this is null, and interpolation then posts
                            // operating_system as empty.
                            string operating_system = commonHelper == null ? null : PrivacyCore.Helper.Extensions.ToEscapeDataString(
                                commonHelper.GetOSInfo());

                            string postData = string.Empty;

                            // The two bodies differ only in the trailing ActivationKey field. That
                            // field is left out when the key is blank or the literal text "null".
                            if (string.IsNullOrWhiteSpace(activationKey) || activationKey == "null")
                            {
                                postData = $"GUID={guid}&LicenseState={licenseState}&app_version={app_version}&email={email}&toast=-1" +
                                           $"&privacyScore={privacyScore}&fpChangesLeft={fpChangesLeft}&cookiesLeftToClear={cookiesLeftToClear}" +
                                           $"&trackingAttemptsBlocked={trackingAttemptsBlocked}&totalCookies={totalCookies}&build_version={build_version}" +
                                           $"&is_freemium={isFreemium}&is_elite={isElite}&installed_language={installed_language}&operating_system={operating_system}" +
                                           $"&EventType={eventType}";
                            }
                            else
                            {
                                postData = $"GUID={guid}&LicenseState={licenseState}&app_version={app_version}&email={email}&toast=-1" +
                                           $"&privacyScore={privacyScore}&fpChangesLeft={fpChangesLeft}&cookiesLeftToClear={cookiesLeftToClear}" +
                                           $"&trackingAttemptsBlocked={trackingAttemptsBlocked}&totalCookies={totalCookies}&build_version={build_version}" +
                                           $"&is_freemium={isFreemium}&is_elite={isElite}&installed_language={installed_language}&operating_system={operating_system}" +
                                           $"&EventType={eventType}&ActivationKey={activationKey}";
                            }
                            // datetime is sent only when the caller supplies the original event
                            // time, which is how a resend carries it.
                            if (epochTime.HasValue)
                                postData += $"&datetime={epochTime}";

                            // UploadString blocks this pool thread until the response arrives. A
                            // transport or HTTP error throws and lands in the catch, which queues
                            // the event.
                            using (System.Net.WebClient wc = new System.Net.WebClient())
                            {
                                wc.Headers[global::System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                                postResult = wc.UploadString(EllaLioAPI_V2_URL, postData);
                                // Success means the trimmed response, ignoring case, is "success"
                                // or "200". Any other text counts as failure.
                                if (postResult?.ToLower().Trim() == "success" || postResult?.ToLower().Trim() == "200")
                                {
                                    // Only a call that carries epochTime removes a queue entry.
                                    // The entry is found by rebuilding its text, so eventType,
                                    // the state as passed in and epochTime must match the queued
                                    // text exactly.
                                    if (epochTime.HasValue)
                                    {
                                        string postPending = $"{eventType}-{queuedLicenseState}-{epochTime}~";

                                        // Replace removes every exact copy of the entry. Trim only
                                        // strips whitespace, so the remaining entries keep their
                                        // '~' separators.
                                        pending = pending.Replace(postPending, "");
                                        pending = string.IsNullOrWhiteSpace(pending) ? string.Empty : pending.Trim();
                                        PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue(Helper.Pending, pending);
                                    }
                                }
                                else
                                {
                                    // A non-success response is queued the same way as the offline
                                    // case, unless this call is itself a resend.
                                    if (!isPending)
                                    {
                                        pending += $"{eventType}-{queuedLicenseState}-{PrivacyCore.Helper.Extensions.LocalToEpochNoNull(DateTime.Now)}~";
                                        PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue(Helper.Pending, pending);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!isPending)
                        {
                            // If the failure came before queuedLicenseState was set, the entry has
                            // an empty state part, as in "install--E~".
                            pending += $"{eventType}-{queuedLicenseState}-{PrivacyCore.Helper.Extensions.LocalToEpochNoNull(DateTime.Now)}~";
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue(Helper.Pending, pending);
                        }
                    }
                }
                // The task is not awaited, and its failures are handled inside. The catch below
                // only sees a failure to start it.
                Task.Factory.StartNew(sendEllaLioAPIRequest);
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "InstallEllaLioAPICallout_V2");
            }

        }
        /// <summary>
        /// Event name strings exposed for callers; each value matches its field name.
        /// </summary>
        public static readonly String uninstaller006 = "uninstaller006";

        public static readonly String uninstaller007 = "uninstaller007";
        public static readonly String uninstaller008 = "uninstaller008";
        public static readonly String uninstaller009 = "uninstaller009";

        /// <summary>
        /// Event and category strings exposed for callers; the value of GeneralClick contains a
        /// space.
        /// </summary>
        public static readonly String GeneralClick = "General Click";
        public static readonly String Exit = "Exit";
        public static readonly String Minimize = "Minimize";
        public static readonly String Screen = "Screen";
        /// <summary>
        /// Because this class has a field named System, expressions here reach the namespace
        /// through global::, as the header assignments do. Type names such as System.Net.WebClient
        /// in new still resolve to the namespace.
        /// </summary>
        public static readonly String System = "System";
        /// <summary>
        /// Posts conv_type=eventType to App.PixelUrl. It does so only when the registry app_version
        /// contains "landeLin" (case-sensitive) and PixelUrl is non-blank. There is no queue or
        /// retry; every failure is only logged.
        /// </summary>
        public static void SubmitPixelUrl(string eventType)
        {
            try
            {
                string appVersion = Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("app_version"));

                if (!string.IsNullOrWhiteSpace(appVersion) && appVersion.Contains("landeLin"))
                {
                    void Execute()
                    {
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(App.PixelUrl))
                            {
                                if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                                {
                                    // Thrown so that the outer catch logs it with the
                                    // "SubmitPixelUrl - geturl" tag; the inner catch does not
                                    // cover this line.
                                    throw new Exception("No internet connection.");
                                }

                                try
                                {

                                    // The body starts with '&', so the form has an empty leading
                                    // field before conv_type.
                                    string postData = $"&conv_type={eventType}";
                                    string postResult = "";

                                    using (System.Net.WebClient wc = new System.Net.WebClient())
                                    {
                                        wc.Headers[global::System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                                        postResult = wc.UploadString(App.PixelUrl, postData);
                                        // Success is "ok" or "200" after trim and ignoring case;
                                        // any other response is logged together with its text.
                                        if (postResult?.ToLower().Trim() == "ok" || postResult?.ToLower().Trim() == "200")
                                        {
                                        }
                                        else
                                        {
                                            App.UpdateMessageFromException(new Exception("Bad response from Pixel URL: " + postResult), "SubmitPixelUrl");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    App.UpdateMessageFromException(ex, "SubmitPixelUrl - response");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            App.UpdateMessageFromException(ex, "SubmitPixelUrl - geturl");
                        }
                    }

                    Task.Factory.StartNew(Execute);
                }
            }
            catch (Exception exception)
            {
                App.UpdateMessageFromException(exception, "SubmitPixelUrl");
            }
        }
        /// <summary>
        /// Posts uninstall feedback on a pool task. It returns without sending or logging when
        /// offline or when the feedback is blank. Nothing is queued for later.
        /// </summary>
        public static void SendFeedback(String feedback)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Built inside the task, so the server URL is read when the task runs.
                        string URL = PrivacyCore.PrivacyCore.Instance.GetServerUrl() + "/api/v2/feedback";

                        if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                        {
                            return;
                        }

                        if (!String.IsNullOrWhiteSpace(feedback))
                        {
                            String guid = PrivacyCore.Helper.Extensions.ToEscapeDataString(Convert.ToString(
                                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("GUID")));

                            // Reassigns the captured parameter with its escaped form; the escaped
                            // text is what goes into data.
                            feedback = PrivacyCore.Helper.Extensions.ToEscapeDataString(feedback);

                            string licenseType = PrivacyCore.Helper.Extensions.ToEscapeDataString(Convert.ToString(
                                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("LicenseType")));

                            String app_version = PrivacyCore.Helper.Extensions.ToEscapeDataString(Convert.ToString(
                                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("app_version")));

                            int.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookies")), out int totalCookiesValue);
                            string totalCookies = PrivacyCore.Helper.Extensions.ToEscapeDataString($"{totalCookiesValue}");

                            int.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("PrivacyScore")), out int privacyScoreValue);
                            string privacyScore = PrivacyCore.Helper.Extensions.ToEscapeDataString($"{privacyScoreValue}");

                            int.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TrackingAttemptsBlocked")), out int trackingAttemptsBlockedValue);
                            string trackingAttemptsBlocked = PrivacyCore.Helper.Extensions.ToEscapeDataString($"{trackingAttemptsBlockedValue}");

                            string build_version = PrivacyCore.Helper.Extensions.ToEscapeDataString(Convert.ToString(
                                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("DisplayVersion")));

                            // The current local time as an epoch value, escaped, is sent as
                            // datetime.
                            string datetime = PrivacyCore.Helper.Extensions.ToEscapeDataString(Convert.ToString(
                                PrivacyCore.Helper.Extensions.LocalToEpochNoNull(DateTime.Now)));

                            // source is always Uninstall, whatever the caller.
                            String postData = $"guid={guid}&app_version={app_version}&source=Uninstall&data={feedback}&LicenseType={licenseType}&build_version={build_version}&TotalCookies={totalCookies}&PrivacyScore={privacyScore}&TrackingAttemptsBlocked={trackingAttemptsBlocked}&datetime={datetime}";

                            String postResult = string.Empty;

                            try
                            {
                                using (System.Net.WebClient wc = new System.Net.WebClient())
                                {
                                    wc.Headers[global::System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                                    postResult = wc.UploadString(URL, postData);
                                    // A response that does not match falls out of the method with
                                    // no log. Only exceptions are logged.
                                    if (postResult?.ToLower().Trim() == "feedback added" || postResult?.ToLower().Trim() == "200")
                                    {
                                        return;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                App.UpdateMessageFromException(ex, "SendFeedback");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        App.UpdateMessageFromException(ex, "SendFeedback");
                    }
                });
            }
            catch (Exception exception)
            {
                App.UpdateMessageFromException(exception, "SendFeedback");
            }
        }
    }
}
