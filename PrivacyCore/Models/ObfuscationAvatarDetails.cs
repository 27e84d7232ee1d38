namespace PrivacyCore.Models
{
    /// <summary>
    /// The current fingerprint avatar of a browser, kept as JSON in config under
    /// "TrackignDetails&lt;Browser&gt;".
    /// </summary>
    public class ObfuscationAvatarDetails
    {
        public int AvatarID { get; set; }
        public string AvatarName { get; set; }
    }
}
