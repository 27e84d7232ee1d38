namespace PrivacyCore.Models
{
    /// <summary>
    /// A browser plugin (navigator.plugins entry) the extension presents for the intercepted
    /// user agent. Row of the Plugins table.
    /// </summary>
    public class Plugin
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
    }
}
