/*
 * A chat room as exchanged with the server: its operators, heartbeat counters, dates and message
 * list. ChatService keeps one as the current room and appends incoming messages whose FromId
 * matches its Id.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace WAChat.Models
{
    public class ChatRoom
    {
        /// <summary>
        /// The attribute maps the JSON name RoomId to Id for Newtonsoft.Json.
        /// </summary>
        [JsonProperty("RoomId")]
        public string Id { get; set; }
        public string Theme { get; set; }
        public string RequestedBy { get; set; }
        public Dictionary<string, RoomOperator> Operators { get; set; }
        public DateTime LastHeartbeat { get; set; }
        public int HeartbeatCount { get; set; }
        public int MissedHeartbeatsCount { get; set; }
        public int UnreadCount { get; set; }
        public DateTime CreatedDate { get; set; }
        public List<MessagePayload> Messages { get; set; }
        public DateTime LastActivityDate { get; set; }
        public bool DoHeartbeat { get; set; }
    }
}
