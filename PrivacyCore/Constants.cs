/*
 * Holds fixed path pieces under the user's app data folders, plus one config key name. The cookie
 * paths without a leading backslash need one added by the caller, while the Edge ones already
 * start with one and are appended directly; BrowserHelper joins IECookiePath with "\\" and
 * EdgeCookiePath with nothing.
 */
namespace PrivacyCore
{
    /// <summary>
    /// Reached through `using PrivacyCore;`: browser store locations below the user's app data
    /// folders, joined by the callers as they are written here.
    /// </summary>
    public static class Constants
    {
        public static class CookieLocations
        {
            public const string ChromeUserCookiePath = @"Google\Chrome\User Data\Default\Cookies";
            public const string OperaCookiePath = @"Opera Software\Opera Stable\Cookies";
            public const string IECookiePath = @"Microsoft\Windows\Cookies";
            public const string IEFlashSharedPath = @"Macromedia\Flash Player\#SharedObjects";
            public const string IEMacromediaFlashPath = @"Macromedia\Flash Player\macromedia.com\support\flashplayer\sys";
            public const string EdgeCookiePath = @"\Packages\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\AC";
            public const string EdgeBaseCookiePath = @"\MicrosoftEdge\Cookies";
            public const string EdgeOneCookiePath = @"\#!001\MicrosoftEdge\Cookies";
            public const string EdgeOneUserStore = @"\#!001\MicrosoftEdge\User\Default\DOMStore";
            public const string EdgeTwoCookiePath = @"\#!002\MicrosoftEdge\Cookies";
            public const string EdgeTwoUserStore = @"\#!002\MicrosoftEdge\User\Default\DOMStore";
        }

        /// <summary>
        /// DWSNewIntalled uses nameof, so the key's text is exactly the member's spelling, and
        /// renaming the member changes the key that is stored and looked up.
        /// </summary>
        public static class ConfigKey
        {
            public const string DWSNewIntalled = nameof(DWSNewIntalled);
        }
    }
}
