using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace PrivacyCore.Helper
{
    public class CommonHelper
    {
        public string GetLocalAppDataPath() => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// True when the configured server answers; failures are logged, not thrown.
        /// </summary>
        public bool CheckForInternetConnection() => Request("HEAD") != null;

        /// <summary>
        /// Local time from the configured server's Date header, or the machine's clock when it
        /// cannot be reached.
        /// </summary>
        public DateTime GetNetworkTime()
        {
            using (var response = Request("HEAD"))
            {
                return DateTime.TryParse(response?.Headers[HttpResponseHeader.Date], out DateTime time) ? time : DateTime.Now;
            }
        }

        private HttpWebResponse Request(string method)
        {
            string url = PrivacyCore.Instance.GetServerUrl();
            if (url.NullOrWhitespace())
                return null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url + "/");
                request.Method = method;
                request.Timeout = 5000;
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return (HttpWebResponse)ex.Response;
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
                return null;
            }
        }

        /// <summary>
        /// Runs a program hidden and waits for it; false when it cannot be started.
        /// </summary>
        public bool RunFile(string fileName, string workingDirectory, string verb, string arguments)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo
                {
                    FileName = fileName,
                    WorkingDirectory = workingDirectory,
                    Verb = verb,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }))
                {
                    process.WaitForExit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Windows' name for the running version, e.g. "Windows 7 6.1.7601".
        /// </summary>
        public string GetOSInfo()
        {
            var version = Environment.OSVersion.Version;
            string name = Environment.OSVersion.Platform != PlatformID.Win32NT ? Environment.OSVersion.Platform.ToString() : version.Major == 5 ? "Windows XP" : version.Major == 6 && version.Minor == 0 ? "Windows Vista" :
                          version.Major == 6 && version.Minor == 1 ? "Windows 7" : version.Major == 6 && version.Minor == 2 ? "Windows 8" :
                          version.Major == 6 && version.Minor == 3 ? "Windows 8.1" : version.Major == 10 ? "Windows 10" : Environment.OSVersion.Platform.ToString();
            return name + " " + version;
        }

        public string GetMachineConfiguration() =>
            GetOSInfo() + ", " + (Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit") + ", " + Environment.ProcessorCount + " processors";

        /// <summary>
        /// Whether a process of that name runs; an empty name means the product's main program.
        /// </summary>
        public bool IsApplicationRunning(string processName)
        {
            if (processName.NullOrWhitespace())
                processName = PrivacyCore.Instance.GetMainApplicationName();
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)).Any();
        }

        public bool EmailValid(string email) => !email.NullOrWhitespace() && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// Empty when the key has the form of groups of letters and digits joined by dashes, else
        /// the reason it is refused.
        /// </summary>
        public string ActivationKeyValid(string activationKey)
        {
            if (activationKey.NullOrWhitespace())
                return "activation_key_empty";
            return Regex.IsMatch(activationKey.Trim(), @"^[A-Za-z0-9]+(-[A-Za-z0-9]+)*$") ? string.Empty : "invalid_activation_key";
        }

        public string GetRandomString() => Guid.NewGuid().ToString();
    }
}
