namespace PrivacyCore.Models
{
    /// <summary>
    /// The user agent a browser presents, with the ids of its plugins (comma-separated).
    /// Row of the UAIntercept table.
    /// </summary>
    public class UAIntercept
    {
        public string UserAgent { get; set; }
        public string Plugins { get; set; }
    }
}
