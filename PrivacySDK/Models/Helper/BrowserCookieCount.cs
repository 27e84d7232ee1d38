/*
 * Holds one count per named browser plus a total, as filled by the SDK's cookie counting and
 * printed by the example program.
 */
using System.Runtime.InteropServices;

namespace PrivacySDK.Models.Helper
{
    [ComVisible(true)]
    public class BrowserCookieCount
    {
        public int GoogleChrome { get; set; }
        public int Opera { get; set; }
        public int MozillaFirefox { get; set; }
        public int InternetExplorer { get; set; }
        public int MicrosoftEdge { get; set; }
        public int TotalCookies { get; set; }
    }
}
