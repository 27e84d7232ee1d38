namespace PrivacyCore.Models.Helpers
{
    /// <summary>
    /// One fingerprint (obfuscation) change: the avatar taken and when. Row of the
    /// Obfuscations table.
    /// </summary>
    public class Obfuscations
    {
        public int Id { get; set; }
        public int AvatarID { get; set; }
        public string AvatarName { get; set; }
        public System.DateTime DateTime { get; set; }
    }
}
