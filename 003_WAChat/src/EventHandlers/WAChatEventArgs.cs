/*
 * Event arguments for ChatService events: a base type that carries the room id, and a generic
 * subtype that adds one data value.
 */
namespace WAChat.EventHandlers
{
    public class WAChatEventArgs
    {
        public string RoomId { get; set; }

        public WAChatEventArgs()
        {

        }

        public WAChatEventArgs(string roomId)
        {
            this.RoomId = roomId;
        }
    }

    /// <summary>
    /// Event data carried with the room it belongs to.
    /// </summary>
    public class WAChatEventArgs<T> : WAChatEventArgs
    {
        public T Data { get; set; }

        /// <summary>
        /// RoomId stays null with this constructor, as in the operator availability events.
        /// </summary>
        public WAChatEventArgs(T data)
        {
            this.Data = data;
        }

        public WAChatEventArgs(string roomId, T data) : base(roomId)
        {
            this.Data = data;
        }
    }
}
