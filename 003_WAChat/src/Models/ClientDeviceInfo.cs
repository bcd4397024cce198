/*
 * Device details from the init model, sent with initiateClient and requestChat.
 */
namespace WAChat.Models
{
    public class ClientDeviceInfo
    {
        public BrowserInfo BrowserInfo { get; set; }
        public int[] Resolution { get; set; }
    }
}
