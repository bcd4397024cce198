/*
 * One chat message; ChatService stores it in the current room only when FromId equals that room's
 * Id.
 */
using System;

namespace WAChat.Models
{
    public class MessagePayload
    {
        public string Message { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsEvent { get; set; }
        public string FromId { get; set; }
        public string DisplayName { get; set; }
    }
}
