using PrivacyCore.Models.Enum;
using System.IO;
using Xunit;

namespace PrivacyTests
{
    /// <summary>
    /// The PrivacyCore rules AppUninstaller's uninstall job rests on: the names it removes by,
    /// the filter it stops, and RunFile waiting for each program it runs.
    /// </summary>
    [Collection("Core")]
    public class UninstallerRulesTests
    {
        private static PrivacyCore.PrivacyCore Core => PrivacyCore.PrivacyCore.Instance;

        [Fact]
        public void UninstallerRules_NamesAndFilterPath_FollowTheProduct()
        {
            Sandbox.NewHome(Products.Avast);
            // No filter value: empty, so the uninstaller's Replace does not throw.
            Assert.Equal(string.Empty, Core.GetFilterPath());

            // As the installer writes it: quoted, under HKLM <AppName>Filter.
            Core.RegistryHelper.SaveHKLMKeyValue("AvastFilter", "\"C:\\Avast\\NetFilter\\AvastPrivacyFilter.exe\"");
            Assert.Equal("C:\\Avast\\NetFilter\\AvastPrivacyFilter.exe", Core.GetFilterPath().Replace("\"", ""));

            Assert.Equal("Avast", Core.GetProductName());
            Assert.Equal("Avast", Core.GetShortcutAppName());
            Assert.Equal(Core.CommonHelper.GetLocalAppDataPath() + "\\Avast", Core.GetLocalAppProductFolderPath());
            Sandbox.NewHome();
        }

        [Fact]
        public void UninstallerRules_RunFile_WaitsForTheProgram_FalseWhenMissing()
        {
            string done = Path.Combine(Sandbox.NewHome(), "done.txt");
            Assert.True(Core.CommonHelper.RunFile("/bin/sh", "", "", "-c \"sleep 1; echo ok > '" + done + "'\""));
            // Returned only once the program ended, as each uninstall step expects.
            Assert.True(File.Exists(done));
            Assert.False(Core.CommonHelper.RunFile(Path.Combine(Path.GetTempPath(), "no-such-program"), "", "", ""));
        }
    }
}
