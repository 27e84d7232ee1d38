using System;
using System.Linq;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// The site domain of a page address, in the form the cookie whitelist and the tracking
    /// table hold it: lower case, without "www." or other sub-domains ("https://www.bbc.co.uk/x"
    /// gives "bbc.co.uk").
    /// </summary>
    public static class GetDomain
    {
        // Second-level labels under a two-letter country code that belong to the suffix
        // (co.uk, com.au, ac.jp ...).
        private static readonly string[] SecondLevels = { "ac", "co", "com", "edu", "gov", "net", "org" };

        /// <summary>
        /// Returns "" for an empty, unparsable or non-web (chrome://, file://) address.
        /// An address without a scheme is read as http. IP addresses come back whole.
        /// </summary>
        public static string GetDomainFromUrl(string url)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                    return string.Empty;
                url = url.Trim();
                if (!url.Contains("://"))
                    url = "http://" + url;

                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    return string.Empty;

                string host = uri.Host.ToLowerInvariant().TrimEnd('.');
                if (host.Length == 0 || uri.HostNameType != UriHostNameType.Dns)
                    return host;

                string[] labels = host.Split('.');
                if (labels.Length <= 2)
                    return host;

                int take = labels[labels.Length - 1].Length == 2 && SecondLevels.Contains(labels[labels.Length - 2]) ? 3 : 2;
                return string.Join(".", labels.Skip(labels.Length - take));
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }
    }
}
