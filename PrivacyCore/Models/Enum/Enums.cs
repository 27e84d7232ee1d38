namespace PrivacyCore.Models.Enum
{
    /// <summary>
    /// The parts name one browser in two ways; each pair is one value.
    /// </summary>
    public enum Browsers
    {
        GoogleChrome = 0,
        Chrome = GoogleChrome,
        MozillaFirefox = 1,
        Firefox = MozillaFirefox,
        InternetExplorer = 2,
        MicrosoftEdge = 3,
        Edge = MicrosoftEdge,
        Opera = 4
    }

    public enum Products
    {
        EllaLio,
        Standard,
        Premium,
        Mobile,
        Talnenia,
        Antitrack,
        AntitrackMidalin,
        Avast,
        AVG,
        AVGIS,
        AVGO
    }

    /// <summary>
    /// Windows LCIDs; English is the fallback.
    /// </summary>
    public enum Language
    {
        English = 1033,
        German = 1031
    }

    public enum License
    {
        Free,
        FreeActive,
        FreeActiveValid,
        PlusActive,
        EliteActive,
        InvalidLicense
    }
}
