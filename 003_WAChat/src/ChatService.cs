/*
 * Wraps a SignalR hub connection for the visitor side of a chat. The constructor runs Init, which
 * registers handlers for the calls the server makes to this client and then connects. Those
 * handlers update shared state (ChatRoom, HasActiveChat, ClientInfo, Username) and raise the
 * matching events. Setup is driven by the server's userIdAssigned call: it fixes UserId, gets the
 * init model from the caller's function and invokes initiateClient, after which IsInitialized is
 * set and an existing room may be resumed. Outgoing methods send Theme and UserId with each hub
 * call, and UserId stays null until userIdAssigned arrives.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WAChat.EventHandlers;
using WAChat.Models;

namespace WAChat
{
    public class ChatService
    {
        /// <summary>
        /// Built once in Init and reused; each reconnect restarts this same instance.
        /// </summary>
        private HubConnection _hubConnection;
        /// <summary>
        /// Set from the init model in the userIdAssigned handler and sent again by
        /// RequestChatAsync; null before that handler runs.
        /// </summary>
        private ClientDeviceInfo _DeviceInfo;

        /// <summary>
        /// Created on each successful ConnectAsync and disposed by DisconnectAsync.
        /// </summary>
        private System.Threading.Timer _HeartbeatTimer;
        /// <summary>
        /// Only SendUserHeartbeat changes it, adding one per heartbeat sent while connected.
        /// </summary>
        private int _HeartbeatCount;
        /// <summary>
        /// Set by DisconnectAsync before stopping and cleared by ConnectAsync; the Closed handler
        /// reads it to tell a requested stop from a dropped connection.
        /// </summary>
        private bool _IsStopping;

        /// <summary>
        /// True only after StartAsync succeeds; it guards ConnectAsync, DisconnectAsync, heartbeats
        /// and GetAllMessages.
        /// </summary>
        public bool IsConnected { get; private set; }
        public string Username { get; private set; }
        public ChatRoom ChatRoom { get; private set; }
        /// <summary>
        /// Set when a request is accepted or the server returns an existing room; cleared by the
        /// chatTerminated callback or TeminateChat.
        /// </summary>
        public bool HasActiveChat { get; private set; }
        /// <summary>
        /// Starts true before any connect attempt; ConnectAsync sets it from the outcome of each
        /// start.
        /// </summary>
        public bool WillConnect { get; private set; } = true;
        /// <summary>
        /// Sent as the first argument of every hub call.
        /// </summary>
        private string Theme { get; set; }
        private string UserId { get; set; }
        /// <summary>
        /// Returned by initiateClient; the operator availability callbacks update its flag in
        /// place.
        /// </summary>
        private ClientInfo ClientInfo { get; set; }
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// False until initiateClient has returned a ClientInfo.
        /// </summary>
        public bool OperatorsAvailable
        {
            get
            {
                return ClientInfo?.HasAvailableOperators ?? false;
            }
        }

        /// <summary>
        /// The init model's UserInfo, also passed to initiateClient as profile data.
        /// </summary>
        public object UserInfo { get; private set; }

        public event EventHandler<WAChatEventArgs<MessagePayload>> OnMessageReceived;
        public event EventHandler<WAChatEventArgs> OnConnectionClosed;
        public event EventHandler<WAChatEventArgs<string>> OnOperatorStartTyping;
        public event EventHandler<WAChatEventArgs<string>> OnOperatorStopTyping;
        public event EventHandler<WAChatEventArgs<string>> OnChatTerminated;
        public event EventHandler<WAChatEventArgs> OnChatRequestReceived;
        public event EventHandler<WAChatEventArgs> OnChatRequestAccepted;
        public event EventHandler<WAChatEventArgs<bool>> OnOperatorAvailabilityChange;
        public event EventHandler<WAChatEventArgs> InitializedConnection;
        public event EventHandler<WAChatEventArgs> StartedWithChat;

        /// <summary>
        /// Names the server uses to call this client; each must match the name the hub sends.
        /// </summary>
        class Callbacks
        {
            public static readonly string MessageReceived = "messageReceived";
            public static readonly string UserLeft = "userLeft";
            public static readonly string ChatRequestReceived = "chatRequestReceived";
            public static readonly string ChatRequestAccepted = "chatRequestAccepted";
            public static readonly string ChatTerminated = "chatTerminated";
            public static readonly string StartTyping = "startTyping";
            public static readonly string StopTyping = "stopTyping";
            public static readonly string OperatorsAvailable = "operatorsAvailable";
            public static readonly string OperatorsUnavailable = "operatorsUnavailable";
            public static readonly string UserIdAssigned = "userIdAssigned";

        }
        /// <summary>
        /// Server hub method names used with SendAsync and InvokeAsync.
        /// </summary>
        class HubMethods
        {
            public static readonly string RequestChat = "requestChat";
            public static readonly string SendMessage = "sendMessageToRoom";
            public static readonly string SendStartTyping = "SendStartTypingNotificationToRoom";
            public static readonly string SendStopTyping = "SendStopTypingNotificationToRoom";
            public static readonly string SendUserHeartbeat = "userHeartbeat";
            public static readonly string InitiateClient = "initiateClient";
            public static readonly string TerminateChat = "terminateChat";
            public static readonly string TerminateChatWithTimeout = "TerminateChatWithTimeout";
            public static readonly string UpdateLocation = "UpdateLocation";
        }

        /// <summary>
        /// Init is async void and is not awaited, so the constructor returns before the connection
        /// starts; readiness is signalled by InitializedConnection and IsInitialized.
        /// </summary>
        public ChatService(string theme, Func<Task<InitChatModel>> initChatModelFunc, Action<string> userHandshake, string existingUserId)
        {
            Init("https://chatserver.example/hub", theme, initChatModelFunc, userHandshake, existingUserId);
        }

        /// <summary>
        /// Every handler is registered before ConnectAsync, so a callback that arrives right after
        /// the start is not missed.
        /// </summary>
        private async void Init(string url, string theme, Func<Task<InitChatModel>> initChatModelFunc, Action<string> userHandshake, string existingUserId)
        {
            Theme = theme;

            _hubConnection = new HubConnectionBuilder()
                .WithUrl(url)
                .Build();

            // On close, state is reset before the reconnect attempt so that ConnectAsync's
            // IsConnected guard lets it run; a close that DisconnectAsync asked for is not
            // reconnected, and a failed reconnect is swallowed and there is no retry.
            _hubConnection.Closed += async (error) =>
            {
                OnConnectionClosed?.Invoke(this, new WAChatEventArgs());
                IsConnected = false;
                IsInitialized = false;

                if (_IsStopping) return;

                try
                {
                    await ConnectAsync();
                }
                catch (Exception ex) { }
            };

            _hubConnection.On<string, string, string>(Callbacks.StartTyping, (displayName, userId, room) =>
            {
                // Typing notices are filtered by display name: one whose displayName equals this
                // client's Username raises no event.
                if (displayName != this.Username)
                {
                    OnOperatorStartTyping?.Invoke(this, new WAChatEventArgs<string>(room, displayName));
                }
            });

            _hubConnection.On<string, string, string>(Callbacks.StopTyping, (displayName, userId, room) =>
            {
                if (displayName != this.Username)
                {
                    OnOperatorStopTyping?.Invoke(this, new WAChatEventArgs<string>(room, displayName));
                }
            });

            _hubConnection.On<string, string>(Callbacks.ChatTerminated, (roomId, username) =>
            {
                // Only the current room's termination clears state; if roomId is null and there is
                // no room, null equals null and the event still fires.
                if (ChatRoom?.Id == roomId)
                {
                    ChatRoom = null;
                    HasActiveChat = false;
                    OnChatTerminated?.Invoke(this, new WAChatEventArgs<string>(roomId, username));
                }
            });

            _hubConnection.On<ChatRoom>(Callbacks.ChatRequestReceived, (room) =>
            {
                // The event fires before ChatRoom is replaced, so handlers still see the previous
                // room; HasActiveChat waits for acceptance.
                OnChatRequestReceived?.Invoke(this, new WAChatEventArgs(room.Id));
                ChatRoom = room;
            });

            _hubConnection.On<ChatRoom>(Callbacks.ChatRequestAccepted, (room) =>
            {
                // State is updated before the event, so handlers see the accepted room.
                ChatRoom = room;
                HasActiveChat = true;
                OnChatRequestAccepted?.Invoke(this, new WAChatEventArgs(room.Id));
            });

            _hubConnection.On(Callbacks.OperatorsAvailable, () =>
            {
                // Before initiateClient returns, the event still fires, but OperatorsAvailable
                // keeps returning false.
                if (ClientInfo != null)
                {
                    ClientInfo.HasAvailableOperators = true;
                }
                OnOperatorAvailabilityChange?.Invoke(this, new WAChatEventArgs<bool>(true));
            });

            _hubConnection.On(Callbacks.OperatorsUnavailable, () =>
            {
                if (ClientInfo != null)
                {
                    ClientInfo.HasAvailableOperators = false;
                }
                OnOperatorAvailabilityChange?.Invoke(this, new WAChatEventArgs<bool>(false));
            });

            _hubConnection.On<string>(Callbacks.UserIdAssigned, async (userId) =>
            {
                // A caller-supplied id overrides the server's id, and then userHandshake is not
                // called.
                if (!string.IsNullOrEmpty(existingUserId))
                {
                    UserId = existingUserId;
                }
                else
                {
                    userHandshake(userId);
                    UserId = userId;
                    // Kept as the stored id for the next connect, so a reconnect resumes the room.
                    existingUserId = userId;
                }

                // The init model is fetched again on every userIdAssigned call, so values can
                // change between connections.
                InitChatModel chatModel = await initChatModelFunc();
                UserInfo = chatModel.UserInfo;
                UpdateUsername(chatModel.Username);
                _DeviceInfo = chatModel.DeviceInfo;
                // InitiateClient sets Username once more and may replace it with an existing
                // room's RequestedBy.
                await InitiateClient(Username, chatModel.ChatKey, chatModel.WindowLocation, _DeviceInfo, chatModel.UserInfo);
            });

            _hubConnection.On<MessagePayload>(Callbacks.MessageReceived, (payload) =>
            {
                // A message is stored only when FromId equals the current room's Id, but the event
                // fires for every payload, even null, tagged with the current room id.
                if (payload != null) 
                {
                    if(ChatRoom?.Id == payload.FromId)
                    {
                        ChatRoom?.Messages?.Add(payload);
                    }
                }

                OnMessageReceived?.Invoke(this, new WAChatEventArgs<MessagePayload>(ChatRoom?.Id, payload));
            });

            await ConnectAsync();
        }

        public async Task ConnectAsync()
        {
            if (IsConnected) return;

            // Cleared so that a later drop of this connection is reconnected.
            _IsStopping = false;

            try
            {
                await _hubConnection.StartAsync();
                IsConnected = true;
                // A start that succeeds after a failed one (the network is back) is expected to
                // stay connected again.
                WillConnect = true;

                // First heartbeat after 4 s, then one every 5 s; the timer callback is async void,
                // so send failures are caught and ignored inside it.
                this._HeartbeatTimer = new System.Threading.Timer(
                    async chatService => { try { await SendUserHeartbeat(); } catch (Exception) { } },
                    this, 4000, 5000);
            }
            catch (Exception ex)
            {
                // Any start failure sets WillConnect to false until a later start succeeds.
                IsConnected = false;
                WillConnect = false;
            }
        }

        public async Task DisconnectAsync()
        {
            // Does nothing when not connected.
            if (!IsConnected) return;

            // Set before StopAsync because stopping raises Closed, whose handler returns early on
            // this flag instead of reconnecting.
            _IsStopping = true;
            await _hubConnection.StopAsync();
            this._HeartbeatTimer.Dispose();

            // Only the room and the username are cleared here; HasActiveChat, UserId and
            // ClientInfo keep their values.
            ChatRoom = null;
            Username = null;
            IsConnected = false;
        }

        public async Task SendMessageAsync(string message)
        {
            // With no current room, ChatRoom?.Id sends a null room id.
            await _hubConnection.SendAsync(HubMethods.SendMessage, Theme, UserId, ChatRoom?.Id, message, Username);
        }

        public async Task RequestChatAsync(string username, string initialMessage)
        {
            // An empty or null name becomes "Anonymous".
            UpdateUsername(username);

            // Waits for the server's reply; ChatRoom is then set by the chatRequestReceived and
            // chatRequestAccepted callbacks, not from this result.
            await _hubConnection.InvokeAsync<ChatRoom>(HubMethods.RequestChat, Theme, UserId, Username, initialMessage, _DeviceInfo);
        }

        public async Task SendStartTyping()
        {
            await _hubConnection.SendAsync(HubMethods.SendStartTyping, Theme, UserId, ChatRoom?.Id, Username);
        }

        public async Task SendStopTyping()
        {
            await _hubConnection.SendAsync(HubMethods.SendStopTyping, Theme, UserId, ChatRoom?.Id, Username);
        }

        public async Task TeminateChat(Action afterTerminate = null, bool isTimeout = false)
        {
            // ChatRoom is kept until the chatTerminated callback clears it; afterTerminate runs
            // before HasActiveChat is cleared.
            await _hubConnection.SendAsync(HubMethods.TerminateChatWithTimeout, Theme, UserId, ChatRoom?.Id, Username, isTimeout);

            afterTerminate?.Invoke();
            HasActiveChat = false;
        }

        private async Task SendUserHeartbeat()
        {
            // While disconnected the timer keeps firing but nothing is sent or counted.
            if (IsConnected)
            {
                this._HeartbeatCount++;
                await _hubConnection.SendAsync(HubMethods.SendUserHeartbeat, Theme, UserId);
            }
        }

        private async Task InitiateClient(string username, string clientKey, WindowLocation location, ClientDeviceInfo deviceInfo, object profileData = null)
        {
            // Set before the call; an existing room returned by the server replaces it.
            this.Username = username;

            var initiatedClient = await _hubConnection.InvokeAsync<ClientInfo>(HubMethods.InitiateClient, Theme, UserId, username, clientKey, location, deviceInfo, profileData);
            this.ClientInfo = initiatedClient;

            // Resuming a room sets the username to its RequestedBy, and StartedWithChat fires
            // before InitializedConnection.
            if (this.ClientInfo.ExistingRoom != null)
            {
                this.Username = this.ClientInfo.ExistingRoom.RequestedBy;
                this.ChatRoom = this.ClientInfo.ExistingRoom;
                this.HasActiveChat = true;
                this.StartedWithChat?.Invoke(this, new WAChatEventArgs(this.ChatRoom.Id));
            }
            this.IsInitialized = true;
            this.InitializedConnection?.Invoke(this, new WAChatEventArgs());
        }

        public async Task SendNewLocation(WindowLocation location)
        {
            // Send failures are caught and ignored.
            try
            {
                await _hubConnection.SendAsync(HubMethods.UpdateLocation, Theme, UserId, location);
            }
            catch (Exception ex) { }
        }

        public IEnumerable<MessagePayload> GetAllMessages()
        {
            // Returns null unless connected with an active chat; otherwise the room's own Messages
            // list, which is null if the server sent none.
            if (IsConnected && HasActiveChat)
            {
                return ChatRoom.Messages;
            }

            return null;
        }

        public void UpdateUsername(string newUsername)
        {
            // For example, null or "" gives "Anonymous", and "Ann" is kept as is.
            this.Username = string.IsNullOrEmpty(newUsername) ? "Anonymous" : newUsername;
        }
    }
}
