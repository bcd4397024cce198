/*
 * Invitation settings carried in ClientInfo; ChatService reads none of them.
 */
namespace WAChat.Models
{
    public class ChatInvitation
    {
        public string Title { get; set; }
        public bool Show { get; set; }
        public string Text { get; set; }
        public int Delay { get; set; }
        public string Theme { get; set; }
    }
}
