using Microsoft.Win32;
using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
using System;
using System.IO;
using Xunit;

namespace PrivacyTests
{
    /// <summary>
    /// PrivacyCore is one instance a process: tests that use it run one at a time, each in a
    /// home folder of its own, with the product's registry keys removed, so that app data,
    /// registry values and databases start empty.
    /// </summary>
    [CollectionDefinition("Core", DisableParallelization = true)]
    public class CoreCollection
    {
    }

    public static class Sandbox
    {
        public static string NewHome(Products product = Products.EllaLio)
        {
            string home = Path.Combine(Path.GetTempPath(), "privacytests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "local"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "roaming"));
            Environment.SetEnvironmentVariable("appdata", Path.Combine(home, "roaming"));
            Environment.SetEnvironmentVariable("PRIVACYCORE_SERVER_URL", null);
            PrivacyCore.PrivacyCore.Instance.InitializeProduct(product);
            Registry.CurrentUser.DeleteSubKeyTree(RegistryHelper.HKCUPath, false);
            Registry.LocalMachine.DeleteSubKeyTree(RegistryHelper.HKLMPath, false);
            return home;
        }
    }
}
