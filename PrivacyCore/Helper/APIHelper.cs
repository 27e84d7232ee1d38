using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// Calls to the vendor API at the configured server; every failure is logged and gives null.
    /// </summary>
    public class APIHelper
    {
        public void ActivateCallout(string email, string activationKey) =>
            Post("/activate", new Dictionary<string, string> { { "email", email }, { "activation_key", activationKey } });

        public void ResellerCallout(string activationKey, string email) =>
            Post("/reseller", new Dictionary<string, string> { { "activation_key", activationKey }, { "email", email } });

        /// <summary>
        /// The VPN locations of the key as the server's JSON, or its failure JSON.
        /// </summary>
        public string VPNEndpoint(string activationKey) =>
            Post("/vpn/endpoint", new Dictionary<string, string> { { "activation_key", activationKey } });

        /// <summary>
        /// Whether the server accepts the key for the DWS service; null when it could not be asked.
        /// </summary>
        public bool? DWSAuthentication(string activationKey)
        {
            var response = Post("/dws/authentication", new Dictionary<string, string> { { "activation_key", activationKey } });
            return response == null ? (bool?)null : bool.TryParse(response.Trim(), out bool valid) && valid;
        }

        internal static string Post(string path, Dictionary<string, string> form)
        {
            string url = PrivacyCore.Instance.GetServerUrl();
            if (url.NullOrWhitespace())
            {
                PrivacyCore.Instance.LogHelper.Logger.Info("No server set, not sent: " + path);
                return null;
            }
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string body = string.Join("&", form.Select(f => f.Key.ToEscapeDataString() + "=" + f.Value.ToEscapeDataString()));
                    return Encoding.UTF8.GetString(client.UploadData(url + path, Encoding.UTF8.GetBytes(body)));
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Warn(ex, path);
                return null;
            }
        }
    }
}
