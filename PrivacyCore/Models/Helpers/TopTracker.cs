namespace PrivacyCore.Models.Helpers
{
    /// <summary>
    /// A tracking source with its number of tracking attempts in a time window.
    /// </summary>
    public class TopTracker
    {
        public string Source { get; set; }
        public string Category { get; set; }
        public int Count { get; set; }
    }
}
