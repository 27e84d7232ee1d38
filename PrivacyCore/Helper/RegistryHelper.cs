using Microsoft.Win32;
using System.Linq;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// Per-user values live under HKCU\Software\AppName; the product's uninstall key under HKLM
    /// holds what the installer writes.
    /// </summary>
    public class RegistryHelper
    {
        public static string HKCUPath => @"Software\" + PrivacyCore.Instance.GetAppName();

        public static string HKLMPath => @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + PrivacyCore.Instance.GetAppName();

        public object GetHKCUKeyValue(string name) => GetValue(Registry.CurrentUser, HKCUPath, name, false);

        public void SaveHKCUKeyValue(string name, object value) => SaveValue(Registry.CurrentUser, HKCUPath, name, value);

        public object GetHKLMKeyValue(string name) => GetValue(Registry.LocalMachine, HKLMPath, name, true);

        public void SaveHKLMKeyValue(string name, object value) => SaveValue(Registry.LocalMachine, HKLMPath, name, value);

        /// <summary>
        /// Reads the uninstall key without asking for write access, so it works without
        /// elevation.
        /// </summary>
        public object GetHKLMNonAdminKeyValue(string name) => GetValue(Registry.LocalMachine, HKLMPath, name, false);

        private static object GetValue(RegistryKey root, string path, string name, bool writable)
        {
            try
            {
                using (var key = root.OpenSubKey(path, writable))
                {
                    return key?.GetValue(NameIn(key, name));
                }
            }
            catch (System.Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// The stored name that differs only in case, as Windows matches value names.
        /// </summary>
        private static string NameIn(RegistryKey key, string name) =>
            key.GetValueNames().FirstOrDefault(n => string.Equals(n, name, System.StringComparison.OrdinalIgnoreCase)) ?? name;

        private static void SaveValue(RegistryKey root, string path, string name, object value)
        {
            try
            {
                using (var key = root.CreateSubKey(path))
                {
                    key.SetValue(NameIn(key, name), value.String());
                }
            }
            catch (System.Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }
    }
}
