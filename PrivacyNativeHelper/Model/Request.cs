/*
 * Declares the action names a request may carry and the JSON shapes exchanged with the browser
 * extension. Json.NET fills Request from the incoming message and serializes Response for the
 * reply, so the property names here are the names on the wire.
 */
using PrivacyCore.Models.Helpers;
using System;
using System.Collections.Generic;

namespace PrivacyNativeHelper.Model
{
    /// <summary>
    /// Parsed from the request's action text by name, ignoring case; a numeric string also parses,
    /// even to a number not listed here.
    /// </summary>
    public enum ActionEnum
    {
        /// <summary>
        /// Also the fallback for any unparsable request, and it runs no command.
        /// </summary>
        IconClicked = 0,
        OpenTrackOFF = 1,
        OpenAntiTrack = 2,
        OpenTrackOFFSettings = 3,
        TurnOnProtection = 4,
        ChangeFingerprint = 5,
        ViewAllTrackers = 6,
        ViewAllFingerprintChanges = 7,
        AddCookieWhitelist = 8,
        RemoveCookieWhitelist = 9,
        ClearSelectedData = 10
    }

    public class Request
    {
        public string action { get; set; }
        public string activeUrl { get; set; }
        public int? tabId { get; set; }
        public int? windowId { get; set; }
        public string browser { get; set; }
        public string cookieclearconfig { get; set; }
    }

    public class Response
    {
        public string UA { get; set; }
        public string LicenseType { get; set; }
        /// <summary>
        /// Plugins and Trackers are fields initialized to empty lists, so even a default Response
        /// serializes them as [] rather than null; Json.NET includes public fields by default.
        /// </summary>
        public List<PrivacyCore.Models.Plugin> Plugins = new List<PrivacyCore.Models.Plugin>();
        public string InstalledVersion { get; set; }
        public string Domain { get; set; }
        public string Category { get; set; }
        public List<Trackings> Trackers = new List<Trackings>();
        public int TrackingCount { get; set; }
        public List<TopTracker> TopTrackers { get; set; }
        public List<Obfuscations> FingerprintChanges { get; set; }
        public bool Whitelisted { get; set; }
        public int AvatarID { get; set; }
        public string AvatarName { get; set; }
        public int CurrentTrackingID { get; set; }
        public string CookieClearConfig { get; set; }
        public string P_atlst { get; set; }
        public string DateTime { get; set; }
        public int MinutesLeftForTrackIDChange { get; set; }
        public bool TrialExpired { get; set; }
        public int? tabId { get; set; }
        public int? windowId { get; set; }
        public bool ShowNotification { get; set; }
        public string AppVersion { get; set; }
        public string GUID { get; set; }
        public string Browser { get; set; }
        public string[] DefaultWhitelisted { get; set; }
    }
}
