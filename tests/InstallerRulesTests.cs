using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace PrivacyTests
{
    /// <summary>
    /// The PrivacyCore rules AppInstaller's jobs rest on: the progress bar's file counts, the
    /// language it starts in, and the uninstall-key values an upgrade reads back.
    /// </summary>
    [Collection("Core")]
    public class InstallerRulesTests
    {
        private static PrivacyCore.PrivacyCore Core => PrivacyCore.PrivacyCore.Instance;

        [Fact]
        public void FolderTotalSize_CountsFilesBelowWhenRecursive_AndTopFoldersOtherwise()
        {
            // The NSIS temp folder as the installer gets it, joined with backslashes as it does.
            string temp = Sandbox.NewHome() + @"\temp\EllaLio";
            foreach (var file in new[] { @"\LAPD\a.db", @"\LAPD\sub\b.txt", @"\INSTDIR\EllaLio.exe", @"\EULA\eula.en.txt", @"\EULA\eula.de.txt", @"\SWFT\vc_redist.x64.exe" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(temp + file));
                File.WriteAllText(temp + file, "x");
            }
            File.WriteAllText(temp + @"\loose.txt", "x");

            Assert.Equal(2, Core.GetFolderTotalSize(temp + @"\LAPD", true));
            Assert.Equal(1, Core.GetFolderTotalSize(temp + @"\INSTDIR", true));
            Assert.Equal(2, Core.GetFolderTotalSize(temp + @"\EULA", true));
            // Not recursive: the top folders the cleanup loop deletes (2 units each), not loose files.
            Assert.Equal(4, Core.GetFolderTotalSize(temp, false));
            Assert.Equal(0, Core.GetFolderTotalSize(temp + @"\missing", true));
        }

        [Fact]
        public void LanguageCode_FallsBackFromStoredToMachineToEnglish()
        {
            Sandbox.NewHome();
            // Nothing stored: 0, so the installer asks the machine.
            Assert.Equal(0, Core.GetLanguageCode());
            int lcid = CultureInfo.InstalledUICulture.LCID;
            int expected = Enum.IsDefined(typeof(Language), lcid) ? lcid : 1033;
            Assert.Equal(expected, Core.CheckMachineLanguage());

            Core.RegistryHelper.SaveHKLMKeyValue("InstallerLanguage", "1031");
            Assert.Equal((int)Language.German, Core.GetLanguageCode());
            // A language the installer does not offer counts as none stored.
            Core.RegistryHelper.SaveHKLMKeyValue("InstallerLanguage", "1036");
            Assert.Equal(0, Core.GetLanguageCode());
            Assert.Contains(Language.English, Core.GetLanguages());
            Assert.Contains(Language.German, Core.GetLanguages());
        }

        [Fact]
        public void HKLMValues_SavedByInstall_ReadBackForUpgrade()
        {
            string install = Sandbox.NewHome() + @"\Program Files\EllaLio";
            Assert.Null(Core.RegistryHelper.GetHKLMKeyValue("InstallLocation"));

            // As MakeRegistryEntries writes them.
            Core.RegistryHelper.SaveHKLMKeyValue("InstallLocation", "\"" + install + "\"");
            Core.RegistryHelper.SaveHKLMKeyValue("DisplayVersion", "2.1.0");
            Core.RegistryHelper.SaveHKLMKeyValue("DBRelativePath", "\"" + Core.GetDBPath() + "\"");

            // As the upgrade path and App.CheckAppExists read them.
            Assert.Equal(install, Convert.ToString(Core.RegistryHelper.GetHKLMKeyValue("InstallLocation")).Replace("\"", ""));
            Assert.Equal("2.1.0", Core.RegistryHelper.GetHKLMKeyValue("DisplayVersion").String());
            Assert.Equal("2.1.0", Core.RegistryHelper.GetHKLMNonAdminKeyValue("DisplayVersion").String());
            Assert.EndsWith(@"\EllaLio\EllaLio.sdf", Core.RegistryHelper.GetHKLMKeyValue("DBRelativePath").String().Trim('"'));
            // The per-user key is another key: the value is not there.
            Assert.Null(Core.RegistryHelper.GetHKCUKeyValue("DisplayVersion"));
        }
    }
}
