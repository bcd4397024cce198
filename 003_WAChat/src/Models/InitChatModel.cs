/*
 * Values the caller's init function returns after a user id is assigned; ChatService passes them
 * to initiateClient.
 */
namespace WAChat.Models
{
    public class InitChatModel
    {
        public string Username { get; set; }
        public WindowLocation WindowLocation { get; set; }
        public ClientDeviceInfo DeviceInfo { get; set; }
        public object UserInfo { get; set; }
        public string ChatKey { get; set; }
    }
}
