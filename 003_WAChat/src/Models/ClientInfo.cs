/*
 * Result of initiateClient: ChatService reads HasAvailableOperators, updates it on availability
 * callbacks and resumes ExistingRoom when it is set.
 */
using System.Collections.Generic;

namespace WAChat.Models
{
    public class ClientInfo
    {
        public ClientType Type { get; set; }
        public string UserId { get; set; }
        public string ConnectionId { get; set; }
        public IEnumerable<ChatRoom> Rooms { get; set; }
        public ChatInvitation Invitation { get; set; }
        public bool HasAvailableOperators { get; set; }
        public ChatRoom ExistingRoom { get; set; }
    }
}
