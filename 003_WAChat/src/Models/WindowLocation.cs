/*
 * Page location fields, named as in a browser's window.location, sent when the client is initiated
 * and again through SendNewLocation.
 */
namespace WAChat.Models
{
    public class WindowLocation
    {
        public string Hash { get; set; }
        public string Host { get; set; }
        public string Hostname { get; set; }
        public string Href { get; set; }
        public string Origin { get; set; }
        public string Pathname { get; set; }
        public string Port { get; set; }
        public string Protocol { get; set; }
        public string Search { get; set; }
    }
}
