/*
 * Builds analytics hits as flat string dictionaries and posts them to "/collect" through
 * APIHelper.Post. Both public callouts assemble the common fields in Hit. The event callout then
 * adds category, action, label and value on top, while the screenview callout sends Hit's result
 * as it is.
 */
using System.Collections.Generic;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// Analytics hits, sent to the configured server's /collect with the product, the user's GUID
    /// and what the caller knows of versions and language.
    /// </summary>
    public class GAHelper
    {
        public void EventActionCallout(string screenName, string category, string action, string label, string value, Dictionary<string, string> dimensions,
                                       string isProduction = null, string appVersion = null, string latestVersion = null, string languageCode = null)
        {
            // These are set after Hit, so these four keys replace any same-named entries from
            // dimensions; null arguments are stored as null.
            var hit = Hit("event", screenName, dimensions, isProduction, appVersion, latestVersion, languageCode);
            hit["ec"] = category;
            hit["ea"] = action;
            hit["el"] = label;
            hit["ev"] = value;
            APIHelper.Post("/collect", hit);
        }

        public void ScreenviewCallout(string screenName, Dictionary<string, string> dimensions,
                                      string isProduction = null, string appVersion = null, string latestVersion = null, string languageCode = null) =>
            APIHelper.Post("/collect", Hit("screenview", screenName, dimensions, isProduction, appVersion, latestVersion, languageCode));

        /// <summary>
        /// Copies the caller's dimensions first, then the initializer writes the fixed keys over
        /// them, so a dimension named "t" or "cid" is lost. A null production or app-version
        /// argument falls back to the HKCU value, and String() turns a missing one into "". The
        /// latest version and language fall back to "" directly.
        /// </summary>
        private static Dictionary<string, string> Hit(string type, string screenName, Dictionary<string, string> dimensions,
                                                      string isProduction, string appVersion, string latestVersion, string languageCode)
        {
            var hit = new Dictionary<string, string>(dimensions ?? new Dictionary<string, string>())
            {
                ["t"] = type,
                ["cd"] = screenName,
                ["an"] = PrivacyCore.Instance.GetAppName(),
                ["cid"] = PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("GUID").String(),
                ["production"] = isProduction ?? PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("IsProduction").String(),
                ["av"] = appVersion ?? PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("app_version").String(),
                ["latest"] = latestVersion ?? string.Empty,
                ["ul"] = languageCode ?? string.Empty
            };
            return hit;
        }
    }
}
