/*
 * An operator in a room, held in ChatRoom.Operators.
 */
namespace WAChat.Models
{
    public class RoomOperator
    {
        public string Id { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
    }
}
