/*
 * Browser details reported as part of the client's device info.
 */
namespace WAChat.Models
{
    public class BrowserInfo
    {
        public bool Mobile { get; set; }
        public string Name { get; set; }
        public string OS { get; set; }
        public string Version { get; set; }
        public double VersionNumber { get; set; }
    }
}
