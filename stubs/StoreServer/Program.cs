// Stand-in for the store's server (for the app's tests and the phone program): the host, its JSON (Newtonsoft,
// PascalCase, enums as integers), the /token endpoint, bearer authentication, and the tester's own pages
// (GET /errors, /outbox[?to=address]; POST /tokens/expire[?refresh=true]).
using System.Net;
using System.Security.Cryptography.X509Certificates;
using ApiModels;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace StoreServer;

public static class Program
{
	public static void Main(string[] args) => StoreServerHost.Build(args).Run();
}

/// <summary>
/// Builds the server. Tests: <c>var app = StoreServerHost.Build([], "http://127.0.0.1:0"); await app.StartAsync();</c>,
/// then <c>app.Urls</c> gives the address and <c>StoreServerHost.StoreOf(app)</c> the state (outbox, errors, chats).
/// </summary>
public static class StoreServerHost
{
	/// <summary>Folder of the certificate the setup script makes (server.crt, server.key).</summary>
	public const string DefaultCertDir = "/etc/solridex/certs";

	/// <param name="url">One URL or several separated by ';' (http or https); default from configuration
	/// (--urls or Store:Url), else https://127.0.0.1:443.</param>
	/// <param name="dataFile">The data; default Store:Data, else store.json beside the program.</param>
	public static WebApplication Build(string[] args, string url = null, string dataFile = null)
	{
		var b = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
		var cfg = b.Configuration;
		url ??= cfg["urls"] ?? cfg["Store:Url"] ?? "https://127.0.0.1:443";
		dataFile ??= cfg["Store:Data"] ?? System.IO.Path.Combine(AppContext.BaseDirectory, "store.json");
		var store = Store.Load(dataFile);
		store.TokenLifetime = TimeSpan.FromSeconds(cfg.GetValue("Store:TokenSeconds", 3600));
		store.Chat.OperatorsAvailable = cfg.GetValue("Store:OperatorsAvailable", true);
		store.Chat.AutoAcceptSeconds = cfg.GetValue("Store:ChatAutoAcceptSeconds", 0);
		b.Services.AddSingleton(store);
		b.Services.AddSignalR().AddNewtonsoftJsonProtocol(o => o.PayloadSerializerSettings = Json.Settings);
		b.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.AspNetCore.Server.Kestrel", LogLevel.Error);
		var certDir = cfg["Store:CertDir"] ?? Environment.GetEnvironmentVariable("SOLRIDEX_CERTS") ?? DefaultCertDir;
		b.WebHost.UseSetting(WebHostDefaults.ServerUrlsKey, "");
		b.WebHost.ConfigureKestrel(k =>
		{
			foreach (var u in url.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(s => new Uri(s.Trim())))
			{
				var ip = IPAddress.TryParse(u.Host, out var a) ? a : IPAddress.Loopback;
				k.Listen(ip, u.Port, lo =>
				{
					lo.Protocols = u.Scheme == "https" ? HttpProtocols.Http1AndHttp2 : HttpProtocols.Http1;
					if (u.Scheme != "https") return;
					var crt = System.IO.Path.Combine(certDir, "server.crt");
					if (!File.Exists(crt)) throw new InvalidOperationException($"No certificate at {crt}: run stubs/setup (as root) first, or serve a plain http URL.");
					lo.UseHttps(X509Certificate2.CreateFromPemFile(crt, System.IO.Path.Combine(certDir, "server.key")));
				});
			}
		});
		var app = b.Build();
		Map(app, store);
		return app;
	}

	public static Store StoreOf(WebApplication app) => app.Services.GetRequiredService<Store>();

	static void Map(WebApplication app, Store st)
	{
		// Every /api call needs a bearer token the server issued, not expired; anonymous sessions have one too.
		app.Use(async (c, next) =>
		{
			if (c.Request.Path.StartsWithSegments("/api"))
			{
				var h = c.Request.Headers.Authorization.ToString();
				Session s;
				lock (st) s = h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? st.Read(h[7..].Trim(), "a") : null;
				if (s == null)
				{
					c.Response.StatusCode = 401;
					c.Response.Headers.WWWAuthenticate = "Bearer";
					await c.Response.WriteAsync("{\"Message\":\"Authorization has been denied for this request.\"}");
					return;
				}
				c.Items["session"] = s;
			}
			await next();
		});

		app.MapMethods("/", new[] { "HEAD", "GET" }, () => Results.Text("SolriDex store stand-in", "text/plain"));
		app.MapPost("/token", async (HttpContext c) =>
		{
			var f = await c.Request.ReadFormAsync();
			lock (st) return Token(st, f["grant_type"], f["username"], f["password"], f["refresh_token"]);
		});
		app.MapPost("/tokens/expire", (bool? refresh) => { lock (st) st.ExpireAllTokens(refresh == true); return Json.J(true); });
		app.MapGet("/errors", () => { lock (st) return Json.J(st.Errors); });
		app.MapGet("/outbox", (string to) => { lock (st) return Json.J(st.Outbox.Where(m => to == null || to.Equals(m.To, StringComparison.OrdinalIgnoreCase)).ToList()); });

		// Placeholder images: a blank PNG under every path the data names.
		app.MapGet("/images/{**path}", (string path) => st.ImageKnown("/images/" + path) ? Results.Bytes(BlankPng, "image/png") : Results.NotFound());
		app.MapGet(SolriDexDefaultImage, () => Results.Bytes(BlankPng, "image/png"));

		var api = app.MapGroup("/api/v2");
		api.On("POST", "Error", x =>
		{
			var e = x.B<Newtonsoft.Json.Linq.JObject>() ?? new();
			st.Errors.Add(new ErrorReport
			{
				Received = DateTime.UtcNow, User = x.User?.UserName, MethodName = (string)e["MethodName"], Notes = (string)e["Notes"], Platform = (string)e["Platform"],
				AppVersion = (string)e["AppVersion"], OSVersion = (string)e["OSVersion"], Exception = e["Exception"]
			});
			return new ResponseInfo { IsSuccess = true };
		});
		Catalog.Map(api, app.MapGroup("/api/v3"), st);
		Accounts.Map(api, st);
		Carts.Map(api, app.MapGroup("/api/v3"), st);
		Lists.Map(api, st);
		History.Map(api, st);
		ChatHub.Map(app, api, st);
	}

	const string SolriDexDefaultImage = "/ecomm_images/logo.gif";

	static IResult Token(Store st, string grant, string username, string password, string refresh)
	{
		Session s;
		if (grant == "password")
		{
			if (string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password)) s = new Session { Sid = Guid.NewGuid().ToString("N") };
			else
			{
				var u = st.Users.FirstOrDefault(u => u.UserName.Equals(username ?? "", StringComparison.OrdinalIgnoreCase) || (u.Email ?? "").Equals(username ?? "", StringComparison.OrdinalIgnoreCase));
				if (u == null || u.Password != password) return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 400);
				s = new Session { Sid = Guid.NewGuid().ToString("N"), User = u };
			}
		}
		else if (grant == "refresh_token")
		{
			s = st.Read(refresh, "r");
			if (s == null) return Results.Json(new { error = "invalid_grant", error_description = "The refresh token is invalid or expired." }, statusCode: 400);
		}
		else return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
		var name = s.User?.UserName ?? "";
		return Json.J(new Dictionary<string, object>
		{
			["access_token"] = st.Issue("a", s.Sid, name, st.TokenLifetime), ["token_type"] = "bearer", ["expires_in"] = (long)st.TokenLifetime.TotalSeconds,
			["refresh_token"] = st.Issue("r", s.Sid, name, TimeSpan.FromDays(30)), ["userName"] = name
		});
	}

	static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/x8AAwMCAO+ip1sAAAAASUVORK5CYII=");
}

/// <summary>Newtonsoft with the app's own conventions: PascalCase as declared, enums as integers.</summary>
public static class Json
{
	public static readonly JsonSerializerSettings Settings = new() { ContractResolver = new DefaultContractResolver() };
	public static IResult J(object o) => Results.Text(JsonConvert.SerializeObject(o, Settings), "application/json; charset=utf-8");
}

/// <summary>One API call: the request, the caller, and the store, with short helpers for the handlers.</summary>
public sealed class X
{
	public HttpContext C { get; init; }
	public Store S { get; init; }
	public Session Session { get; init; }
	public string Body { get; init; }
	public User User => Session?.User;
	public bool Anonymous => User == null;
	/// <summary>The customer the caller acts for; null when anonymous.</summary>
	public Customer Cust => User == null ? null : S.FindCustomer(User.Code);
	public string Q(string key) => C.Request.Query[key].FirstOrDefault();
	public long QL(string key, long dflt = 0) => long.TryParse(Q(key), out var v) ? v : dflt;
	/// <summary>A route value; Kestrel leaves only an escaped '/' (%2F) undecoded in the path.</summary>
	public string R(string key) => C.Request.RouteValues[key]?.ToString()?.Replace("%2F", "/");
	public long RL(string key) => long.TryParse(R(key), out var v) ? v : 0;
	public T B<T>() => string.IsNullOrWhiteSpace(Body) ? default : JsonConvert.DeserializeObject<T>(Body, Json.Settings);
	/// <summary>A JSON null: what the app reads as "not found" without retrying or reporting an error.</summary>
	public static readonly IResult None = Results.Text("null", "application/json; charset=utf-8");
	public static ResponseInfo Ok(string info = null, string id = null) => new() { IsSuccess = true, ErrorInfo = info, IDVal = id };
	public static ResponseInfo Fail(string info) => new() { IsSuccess = false, ErrorInfo = info };
}

public static class Routes
{
	/// <summary>Maps a handler run under the store's lock; its result goes out as JSON (an IResult as it is).</summary>
	public static void On(this IEndpointRouteBuilder g, string verb, string pattern, Func<X, object> h) =>
		g.MapMethods(pattern, new[] { verb }, async (HttpContext c) =>
		{
			var st = c.RequestServices.GetRequiredService<Store>();
			string body = null;
			if (c.Request.ContentLength != 0 && verb != "GET") using (var r = new StreamReader(c.Request.Body)) body = await r.ReadToEndAsync();
			object res;
			lock (st) res = h(new X { C = c, S = st, Session = c.Items["session"] as Session, Body = body });
			return res as IResult ?? Json.J(res);
		});
}
