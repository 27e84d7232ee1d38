using System;
using System.Runtime.InteropServices;

namespace PrivacySDK.Models.Enum
{
    /// <summary>
    /// Marked ComVisible so COM clients can use this enum as well as .NET callers.
    /// </summary>
    [ComVisible(true)]
    public enum BrowserAttribute
    {
        /// <summary>
        /// Each member has an explicit value from 0 to 7, so reordering members does not change
        /// their numbers.
        /// </summary>
        FlashCookies = 0,
        HTTPCookies = 1,
        AddressBarHistory = 2,
        TemporaryInternetFiles = 3,
        WebsiteHistory = 4,
        Autocomplete = 5,
        BrowserCache = 6,
        MicrosoftSilverlight = 7,
    }
}
