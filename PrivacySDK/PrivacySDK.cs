using PrivacyCore.Models;
using System.Collections.Generic;

namespace PrivacySDK
{
    public static class PrivacySDK
    {
        /// <summary>
        /// The installed browsers, looked up anew on each read.
        /// </summary>
        public static List<BrowserDetail> BrowserDetails => global::PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowsers(out _);
    }
}
