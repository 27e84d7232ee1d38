/*
 * Holds the string names under which settings are stored; each constant is built with nameof, so
 * its value is exactly its own identifier.
 */
namespace PrivacyCore.Models.Constants
{
    /// <summary>
    /// Names of the values kept in the config table and in the product's HKCU key.
    /// </summary>
    public static class ConfigKey
    {
        /// <summary>
        /// Because the value comes from nameof, renaming any of these identifiers also changes the
        /// stored name, and values saved under the old name would no longer be found.
        /// </summary>
        public const string ActivationKey = nameof(ActivationKey);
        public const string BasicActivationKey = nameof(BasicActivationKey);
        public const string ClearCookiesInterval = nameof(ClearCookiesInterval);
        public const string ClearDataSelectionSetting = nameof(ClearDataSelectionSetting);
        /// <summary>
        /// The CH, Edge, FF, IE and Opera suffixes repeat one setting per browser; the
        /// GlobalFGChanges group spells them EDGE and OPERA, and RegistryHelper matches HKCU value
        /// names ignoring case, so in the registry the spelling alone does not tell two values
        /// apart.
        /// </summary>
        public const string ClearDataSelectionSettingCH = nameof(ClearDataSelectionSettingCH);
        public const string ClearDataSelectionSettingEdge = nameof(ClearDataSelectionSettingEdge);
        public const string ClearDataSelectionSettingFF = nameof(ClearDataSelectionSettingFF);
        public const string ClearDataSelectionSettingIE = nameof(ClearDataSelectionSettingIE);
        public const string ClearDataSelectionSettingOpera = nameof(ClearDataSelectionSettingOpera);
        public const string CommandArgs = nameof(CommandArgs);
        public const string CookieClearIntervalCH = nameof(CookieClearIntervalCH);
        public const string CookieClearIntervalEdge = nameof(CookieClearIntervalEdge);
        public const string CookieClearIntervalFF = nameof(CookieClearIntervalFF);
        public const string CookieClearIntervalIE = nameof(CookieClearIntervalIE);
        public const string CookieClearIntervalOpera = nameof(CookieClearIntervalOpera);
        public const string CookieClearedByWeek = nameof(CookieClearedByWeek);
        public const string CookieClearedToday = nameof(CookieClearedToday);
        public const string EnabledSchedCookieClearing = nameof(EnabledSchedCookieClearing);
        public const string EpochAtActivation = nameof(EpochAtActivation);
        public const string EpochAtEliteActivation = nameof(EpochAtEliteActivation);
        public const string EpochAtPlusActivation = nameof(EpochAtPlusActivation);
        /// <summary>
        /// GAHelper reads the HKCU value named "GUID" as the client id of every hit, so this name
        /// has to keep matching that literal.
        /// </summary>
        public const string GUID = nameof(GUID);
        public const string GlobalFGChangesCH = nameof(GlobalFGChangesCH);
        public const string GlobalFGChangesEDGE = nameof(GlobalFGChangesEDGE);
        public const string GlobalFGChangesFF = nameof(GlobalFGChangesFF);
        public const string GlobalFGChangesIE = nameof(GlobalFGChangesIE);
        /// <summary>
        /// Unlike its neighbours, this entry carries no browser suffix.
        /// </summary>
        public const string GlobalFGChangesNetFilter = nameof(GlobalFGChangesNetFilter);
        public const string GlobalFGChangesOPERA = nameof(GlobalFGChangesOPERA);
        public const string HasSeenHowTo = nameof(HasSeenHowTo);
        public const string InstallDate = nameof(InstallDate);
        public const string IsSaveMySetting = nameof(IsSaveMySetting);
        public const string IsVPNToConsider = nameof(IsVPNToConsider);
        public const string LicenseType = nameof(LicenseType);
        public const string OnBoardingSteps = nameof(OnBoardingSteps);
        public const string TotalCookiesCleared = nameof(TotalCookiesCleared);
        public const string TrackingAttemptsBlocked_CurrentID = nameof(TrackingAttemptsBlocked_CurrentID);
        public const string UserEmail = nameof(UserEmail);
        public const string VpnNetworkState = nameof(VpnNetworkState);
        /// <summary>
        /// Its value is the same string as IPMConfig.epochAtLicenseDisabled, so both constants
        /// address one stored value wherever the same store is read.
        /// </summary>
        public const string epochAtLicenseDisabled = nameof(epochAtLicenseDisabled);
    }

    /// <summary>
    /// A second set of setting names, in lower camel case unlike ConfigKey; the values are again
    /// the identifiers themselves.
    /// </summary>
    public static class IPMConfig
    {
        public const string avgpa = nameof(avgpa);
        public const string epochAtInstall = nameof(epochAtInstall);
        public const string epochAtLicenseActivate = nameof(epochAtLicenseActivate);
        public const string epochAtLicenseDisabled = nameof(epochAtLicenseDisabled);
        public const string epochAtPreAuthActivate = nameof(epochAtPreAuthActivate);
    }
}
