// Stand-in for the store's chat server (for the app's tests and the phone program): the SignalR hub at /hub with
// the method and callback names the app's ChatService uses, GET /api/v2/WAChat/UserInfo, and an operator side over
// plain HTTP: GET /operator/chats; POST /operator/chats/{room}/accept?name=, /send?text=, /typing?on=, /end;
// POST /operator/available?on=true|false.
using ApiModels;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WAChat.Models;

namespace StoreServer;

/// <summary>A chat room as sent to the app: ChatRoom (whose id goes out as "RoomId") plus the same id as "Id".</summary>
public class Room : ChatRoom
{
	[JsonProperty("Id")] public string SameId => Id;
	[JsonIgnore] public string UserId { get; set; }
	[JsonIgnore] public string Status { get; set; } = "Waiting";
	[JsonIgnore] public bool VisitorTyping { get; set; }
	[JsonIgnore] public JToken Profile { get; set; }
}

public class Visitor
{
	public string UserId { get; set; }
	public string ConnectionId { get; set; }
	public string Username { get; set; }
	public string Theme { get; set; }
	public JToken Profile { get; set; }
	public ClientDeviceInfo Device { get; set; }
	public WindowLocation Location { get; set; }
	public DateTime LastHeartbeat { get; set; }
	public bool Connected { get; set; }
}

/// <summary>The chat's state: visitors, rooms, whether operators are available.</summary>
public class Chat
{
	public bool OperatorsAvailable { get; set; } = true;
	/// <summary>When above 0, an operator "Sam" accepts each request after this many seconds.</summary>
	public int AutoAcceptSeconds { get; set; }
	public Dictionary<string, Visitor> Visitors { get; } = new();
	public List<Room> Rooms { get; } = new();
	public Room Open(string userId) => Rooms.LastOrDefault(r => r.UserId == userId && r.Status != "Ended");
}

public class ChatHub : Hub
{
	readonly Store st;
	public ChatHub(Store st) => this.st = st;
	Chat Chat => st.Chat;
	static string G(string userId) => "u:" + userId;

	public override async Task OnConnectedAsync()
	{
		await Clients.Caller.SendAsync("userIdAssigned", Guid.NewGuid().ToString("N"));
		await base.OnConnectedAsync();
	}

	public override Task OnDisconnectedAsync(Exception e)
	{
		lock (st) foreach (var v in Chat.Visitors.Values.Where(v => v.ConnectionId == Context.ConnectionId)) v.Connected = false;
		return base.OnDisconnectedAsync(e);
	}

	Visitor Seen(string theme, string userId)
	{
		if (string.IsNullOrEmpty(userId)) return null;
		if (!Chat.Visitors.TryGetValue(userId, out var v)) Chat.Visitors[userId] = v = new Visitor { UserId = userId };
		v.Theme = theme ?? v.Theme;
		v.LastHeartbeat = DateTime.UtcNow;
		v.Connected = true;
		if (v.ConnectionId != Context.ConnectionId) { v.ConnectionId = Context.ConnectionId; Groups.AddToGroupAsync(Context.ConnectionId, G(userId)).Wait(); }
		return v;
	}

	public void UserHeartbeat(string theme, string userId)
	{
		lock (st) Seen(theme, userId);
	}

	public ClientInfo InitiateClient(string theme, string userId, string username, string clientKey, WindowLocation location, ClientDeviceInfo deviceInfo, JToken profileData)
	{
		lock (st)
		{
			var v = Seen(theme, userId);
			if (v != null) { v.Username = string.IsNullOrEmpty(username) ? "Anonymous" : username; v.Profile = profileData; v.Device = deviceInfo; v.Location = location; }
			var room = Chat.Open(userId);
			return new ClientInfo
			{
				Type = ClientType.User, UserId = userId, ConnectionId = Context.ConnectionId, Rooms = room == null ? new List<ChatRoom>() : new List<ChatRoom> { room },
				HasAvailableOperators = Chat.OperatorsAvailable, ExistingRoom = room,
				Invitation = new ChatInvitation { Title = "Need help?", Text = "Chat with our team.", Show = false, Delay = 0, Theme = theme }
			};
		}
	}

	public async Task<ChatRoom> RequestChat(string theme, string userId, string username, string initialMessage, ClientDeviceInfo deviceInfo)
	{
		Room room;
		lock (st)
		{
			var v = Seen(theme, userId);
			if (!Chat.OperatorsAvailable || v == null) room = null;
			else
			{
				if (v != null) { v.Username = string.IsNullOrEmpty(username) ? v.Username : username; v.Device = deviceInfo ?? v.Device; }
				room = Chat.Open(userId);
				if (room == null)
				{
					var now = DateTime.UtcNow;
					room = new Room
					{
						Id = Guid.NewGuid().ToString("N"), Theme = theme, RequestedBy = username, UserId = userId, Profile = v.Profile, CreatedDate = now, LastActivityDate = now, LastHeartbeat = now,
						Operators = new Dictionary<string, RoomOperator>(), Messages = new List<MessagePayload>(), DoHeartbeat = true
					};
					if (!string.IsNullOrWhiteSpace(initialMessage)) room.Messages.Add(new MessagePayload { Message = initialMessage, TimeStamp = now, FromId = room.Id, DisplayName = username });
					Chat.Rooms.Add(room);
				}
			}
		}
		if (room == null) { await Clients.Caller.SendAsync("operatorsUnavailable"); return null; }
		await Clients.Caller.SendAsync("chatRequestReceived", room);
		if (Chat.AutoAcceptSeconds > 0)
		{
			var hub = Context.GetHttpContext().RequestServices.GetRequiredService<IHubContext<ChatHub>>();
			_ = Task.Delay(TimeSpan.FromSeconds(Chat.AutoAcceptSeconds)).ContinueWith(_ => Accept(st, hub, room.Id, "Sam"));
		}
		return room;
	}

	public async Task SendMessageToRoom(string theme, string userId, string roomId, string message, string username)
	{
		MessagePayload p;
		lock (st)
		{
			Seen(theme, userId);
			var room = Chat.Rooms.FirstOrDefault(r => r.Id == roomId && r.Status != "Ended");
			if (room == null) return;
			p = new MessagePayload { Message = message, TimeStamp = DateTime.UtcNow, FromId = roomId, DisplayName = username };
			room.Messages.Add(p);
			room.LastActivityDate = p.TimeStamp;
			room.VisitorTyping = false;
		}
		await Clients.Group(G(userId)).SendAsync("messageReceived", p);
	}

	public void SendStartTypingNotificationToRoom(string theme, string userId, string roomId, string username) => Typing(roomId, true);
	public void SendStopTypingNotificationToRoom(string theme, string userId, string roomId, string username) => Typing(roomId, false);

	void Typing(string roomId, bool on)
	{
		lock (st) if (Chat.Rooms.FirstOrDefault(r => r.Id == roomId) is Room r) r.VisitorTyping = on;
	}

	public Task TerminateChatWithTimeout(string theme, string userId, string roomId, string username, bool isTimeout) => End(st, Clients, roomId, username, isTimeout ? "The request timed out." : $"{username} ended the chat.");
	public Task TerminateChat(string theme, string userId, string roomId, string username) => End(st, Clients, roomId, username, $"{username} ended the chat.");

	public void UpdateLocation(string theme, string userId, WindowLocation location)
	{
		lock (st) if (Seen(theme, userId) is Visitor v) v.Location = location;
	}

	// ---- shared with the operator side ----
	static async Task End(Store st, IHubClients<IClientProxy> clients, string roomId, string by, string note)
	{
		Room room;
		lock (st)
		{
			room = st.Chat.Rooms.FirstOrDefault(r => r.Id == roomId && r.Status != "Ended");
			if (room == null) return;
			room.Status = "Ended";
			room.Messages.Add(new MessagePayload { Message = note, IsEvent = true, TimeStamp = DateTime.UtcNow, FromId = roomId, DisplayName = by });
		}
		await clients.Group(G(room.UserId)).SendAsync("chatTerminated", roomId, by);
	}

	static async Task<object> Accept(Store st, IHubContext<ChatHub> hub, string roomId, string name)
	{
		Room room;
		lock (st)
		{
			room = st.Chat.Rooms.FirstOrDefault(r => r.Id == roomId && r.Status == "Waiting");
			if (room == null) return new { Success = false, Info = "No waiting chat with that id." };
			var op = new RoomOperator { Id = "op-" + name.ToLowerInvariant(), Username = name.ToLowerInvariant(), DisplayName = name };
			room.Operators[op.Id] = op;
			room.Status = "Active";
			room.Messages.Add(new MessagePayload { Message = $"{name} joined the chat.", IsEvent = true, TimeStamp = DateTime.UtcNow, FromId = room.Id, DisplayName = name });
		}
		await hub.Clients.Group(G(room.UserId)).SendAsync("chatRequestAccepted", room);
		return new { Success = true, room.Id };
	}

	public static void Map(WebApplication app, IEndpointRouteBuilder api, Store st)
	{
		app.MapHub<ChatHub>("/hub");
		api.On("GET", "WAChat/UserInfo", x => new WAChatUserInfo
		{
			IsAnonymous = x.Anonymous, Name = x.User?.FullName ?? "", Email = x.User?.Email, Username = x.User?.UserName, CustCode = x.User?.Code,
			DefaultCustCode = x.User?.Codes.FirstOrDefault(), IPAddress = x.C.Connection.RemoteIpAddress?.ToString(), CartNumber = Carts.Current(st, x, false)?.No ?? 0
		});

		var hub = app.Services.GetRequiredService<IHubContext<ChatHub>>();
		string Text(HttpContext c) => c.Request.Query["text"].FirstOrDefault() ?? new StreamReader(c.Request.Body).ReadToEndAsync().Result;
		string Name(HttpContext c) => c.Request.Query["name"].FirstOrDefault() ?? "Sam";
		Room Find(string id) => st.Chat.Rooms.FirstOrDefault(r => r.Id == id);

		app.MapGet("/operator/chats", () =>
		{
			lock (st) return Json.J(new
			{
				st.Chat.OperatorsAvailable,
				Visitors = st.Chat.Visitors.Values,
				Rooms = st.Chat.Rooms.Select(r => new { RoomId = r.Id, r.Status, r.RequestedBy, r.UserId, r.VisitorTyping, r.CreatedDate, r.Operators, r.Messages, r.Profile })
			});
		});
		app.MapPost("/operator/chats/{room}/accept", async (string room, HttpContext c) => Json.J(await Accept(st, hub, room, Name(c))));
		app.MapPost("/operator/chats/{room}/send", async (string room, HttpContext c) =>
		{
			var text = Text(c);
			MessagePayload p;
			Room r;
			lock (st)
			{
				r = Find(room);
				if (r?.Status != "Active" || string.IsNullOrEmpty(text)) return Json.J(new { Success = false, Info = "No active chat with that id, or no text." });
				var op = r.Operators.Values.First();
				p = new MessagePayload { Message = text, TimeStamp = DateTime.UtcNow, FromId = r.Id, DisplayName = c.Request.Query["name"].FirstOrDefault() ?? op.DisplayName };
				r.Messages.Add(p);
				r.LastActivityDate = p.TimeStamp;
			}
			await hub.Clients.Group(G(r.UserId)).SendAsync("messageReceived", p);
			return Json.J(new { Success = true });
		});
		app.MapPost("/operator/chats/{room}/typing", async (string room, bool? on) =>
		{
			Room r;
			RoomOperator op;
			lock (st) { r = Find(room); op = r?.Operators.Values.FirstOrDefault(); }
			if (op == null) return Json.J(new { Success = false, Info = "No active chat with that id." });
			await hub.Clients.Group(G(r.UserId)).SendAsync(on == false ? "stopTyping" : "startTyping", op.DisplayName, op.Id, r.Id);
			return Json.J(new { Success = true });
		});
		app.MapPost("/operator/chats/{room}/end", async (string room, HttpContext c) =>
		{
			var ok = Find(room)?.Status is "Waiting" or "Active";
			await End(st, hub.Clients, room, Name(c), $"{Name(c)} ended the chat.");
			return Json.J(new { Success = ok });
		});
		app.MapPost("/operator/available", async (bool? on) =>
		{
			lock (st) st.Chat.OperatorsAvailable = on != false;
			await hub.Clients.All.SendAsync(on != false ? "operatorsAvailable" : "operatorsUnavailable");
			return Json.J(new { st.Chat.OperatorsAvailable });
		});
	}
}
