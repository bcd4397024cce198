namespace WAChat.EventHandlers
{
    /// <summary>
    /// RoomId may be null, e.g. for messages that arrive with no current room.
    /// </summary>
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
}
