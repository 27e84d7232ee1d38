namespace PrivacyCore.Models
{
    /// <summary>
    /// One entry of the VPN endpoint list; the licence check only tests that the list has any.
    /// </summary>
    public class VPNLocation
    {
    }

    /// <summary>
    /// The VPN endpoint's answer when it refuses a key.
    /// </summary>
    public class VPNLocationFailure
    {
        public string status { get; set; }
        public string message { get; set; }
    }
}
