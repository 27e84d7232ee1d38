using PrivacyCore.Models.Enum;

namespace PrivacyCore.Models
{
    /// <summary>
    /// An installed browser and the folder its profile data was found in.
    /// </summary>
    public class BrowserDetail
    {
        public Browsers Browser { get; set; }
        public string ProfileFolder { get; set; }
    }
}
