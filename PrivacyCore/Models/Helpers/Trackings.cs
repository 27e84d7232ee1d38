namespace PrivacyCore.Models.Helpers
{
    /// <summary>
    /// One tracking attempt blocked on the site Source. Row of the Trackings table.
    /// </summary>
    public class Trackings
    {
        public int Id { get; set; }
        public string Source { get; set; }
        public string Category { get; set; }
        public System.DateTime DateTime { get; set; }
    }
}
