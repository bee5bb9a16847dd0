// Stands in for the app's outside servers (cloud API, push registration, maps web services, weather) as one local HTTP service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CloudServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// One minimal-API host answers sync, profile, device, log, dealer, fault, update,
// push-registration, map and weather routes. It answers lookup routes from the data file, which is
// loaded once at start into Lookup, and keeps what clients post in a Store, whose writes run under
// its lock. Routes in the api group first pass the endpoint filter, which turns the Authorization
// header into a user id with TokenUser and puts it in HttpContext.Items; SyncCall and the device
// route then refuse a body that names another user. Map and weather routes check only a key
// through data.KeyAccepted. The /_stub routes let tests publish a release and read back the stored
// devices, app starts, connections, push registrations and read receipts.
var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
{
    builder.WebHost.UseUrls(Environment.GetEnvironmentVariable("VVM_SERVER_URLS") ?? "http://127.0.0.1:5080");
}
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
});
var app = builder.Build();

var dataPath = Environment.GetEnvironmentVariable("VVM_SERVER_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data.json");
var data = new Lookup(JsonSerializer.Deserialize<DataFile>(File.ReadAllText(dataPath), Store.Json));
var store = new Store(Environment.GetEnvironmentVariable("VVM_SERVER_STATE"));

IResult Error(int status, string message) => Results.Json(new { Message = message }, statusCode: status);

// Bearer endpoints: the token names the user (TokenUser); a missing or unknown token gets 401.
var api = app.MapGroup("").AddEndpointFilter(async (ctx, next) =>
{
    var user = TokenUser(ctx.HttpContext.Request.Headers.Authorization.ToString());
    if (user == null) { return Error(401, "Authorization has been denied for this request."); }
    ctx.HttpContext.Items["user"] = user;
    return await next(ctx);
});

// A sync call: the body's UserId (or Data.UserId), when given, must be the token's user.
Func<HttpContext, Task<IResult>> SyncCall(Func<UserData, string, JsonObject, DateTime, JsonNode> work) => async c =>
{
    var user = (string)c.Items["user"];
    var body = await Body(c);
    if (body == null) { return Error(400, "The request is invalid."); }
    var claimed = Sync.Str(body, "UserId") ?? Sync.Str(body["Data"], "UserId");
    if (!string.IsNullOrEmpty(claimed) && claimed != user) { return Error(403, "The user does not match the token."); }
    var reply = store.Write(s => work(s.User(user), user, body, DateTime.UtcNow));
    return reply == null ? Results.Content("null", "application/json") : Results.Json(reply);
};

// Cloud API: per-user sync sections --------------------------------------------------------------

api.MapPost("/BoatProfileService/v1/BoatProfiles/Sync", SyncCall((u, id, b, now) => Sync.SyncBoats(u, id, b["Data"], now)));
api.MapPost("/EngineService/v1/Engines/Sync", SyncCall((u, id, b, now) => Sync.SyncBuckets(u, b["EngineProfiles"], "Engines", "engines", null, now)));
api.MapPost("/MaintenanceService/v1/MaintenanceLogs/Sync", SyncCall((u, id, b, now) => Sync.SyncBuckets(u, b["MaintenanceProfiles"], "MaintenanceLogs", "maintenance", "MaintenanceLogItems", now)));
api.MapPost("/FaultService/v2/Faults/Sync", SyncCall((u, id, b, now) => Sync.SyncBuckets(u, b["FaultProfiles"], "Faults", "faults", null, now)));
api.MapPost("/PreferredDealerService/v1/PreferredDealers/Sync", SyncCall((u, id, b, now) => Sync.SyncList(u, id, "dealers", b["Data"], "DealerId", null, now)));
api.MapPost("/PerformanceRunService/v1/PerformanceRuns/Sync", SyncCall((u, id, b, now) => Sync.SyncList(u, id, "runs", b["Data"], "RealmId", null, now)));
api.MapPost("/ChecklistService/v1/Checklists/Sync", SyncCall((u, id, b, now) => Sync.SyncList(u, id, "checklists", b["Data"], "RealmId", "ChecklistItems", now)));
api.MapPost("/DayChecklistService/v1/DayChecklists/Sync", SyncCall((u, id, b, now) => Sync.SyncList(u, id, "daychecklists", b["Data"], "RealmId", "DayChecklistItems", now)));
api.MapPost("/MomentService/v1/Moments/Sync", SyncCall((u, id, b, now) => Sync.SyncMoments(u, id, b, now)));
api.MapPost("/ConfigurationService/v1/Settings/Sync", SyncCall((u, id, b, now) =>
{
    // One settings record per user, same newer-or-equal rule; the reply is the stored record.
    var section = u.Section("settings");
    if (b["Data"] is JsonObject settings) { Sync.Upsert(section, "settings", settings, null, null, now); }
    return section.TryGetValue("settings", out var stored) ? stored.Data.DeepClone() : null;
}));

// The client sends its old LastModifiedDate with a name edit, so the server stamps a fresh one
// and sets CreatedDate once.
api.MapPost("/UserProfileService/v1/UserProfiles", SyncCall((u, id, b, now) =>
{
    if (b["Data"] is not JsonObject incoming) { return null; }
    var section = u.Section("profile");
    section.TryGetValue("profile", out var old);
    var profile = (JsonObject)incoming.DeepClone();
    profile["UserId"] = id;
    profile["CreatedDate"] = old?.Data["CreatedDate"]?.DeepClone() ?? now.ToString("o");
    profile["LastModifiedDate"] = now.Ticks;
    section["profile"] = new Rec { Data = profile, Changed = now };
    return profile.DeepClone();
}));
api.MapGet("/UserProfileService/v1/UserProfiles/{userId}", (HttpContext c, string userId) =>
{
    if (userId != (string)c.Items["user"]) { return Error(403, "The user does not match the token."); }
    var profile = store.Read(s => s.Users.TryGetValue(userId, out var u) && u.Section("profile").TryGetValue("profile", out var r) ? r.Data.DeepClone() : null);
    return profile == null ? Error(404, "No user profile was found.") : Results.Json(new JsonObject { ["Data"] = profile });
});

// Sync checks: has anything of the section changed on the server since the client's last sync?
var checks = new Dictionary<string, string>
{
    ["BlockedFaultService/v1/BlockedFaults"] = "faults",
    ["IgnoredFaultService/v1/IgnoredFaults"] = "faults",
    ["ChecklistService/v1/Checklists"] = "checklists",
    ["DayChecklistService/v1/DayChecklists"] = "daychecklists",
    ["ConfigurationService/v1/Settings"] = "settings",
    ["MomentService/v1/Moments"] = "moments.",
    ["PerformanceRunService/v1/PerformanceRuns"] = "runs",
    ["PreferredDealerService/v1/PreferredDealers"] = "dealers"
};
foreach (var (path, section) in checks)
{
    api.MapPost($"/{path}/SyncCheck", SyncCall((u, id, b, now) => new JsonObject
    {
        ["Data"] = Sync.ChangedSince(u, Sync.Str(b, "Timestamp"), (name, r) => section.EndsWith('.') ? name.StartsWith(section) : name == section)
    }));
}
api.MapPost("/BoatProfileChangeLogService/v1/BoatProfileChangeLogs/SyncCheck", SyncCall((u, id, b, now) =>
{
    var boats = ((b["BoatProfiles"] as JsonArray) ?? new JsonArray()).Select(n => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null).ToHashSet();
    var since = Sync.Str(b, "LastSyncDate");
    return new JsonObject
    {
        ["Data"] = Sync.ChangedSince(u, since, (name, r) => name == "boats" ? boats.Contains(Sync.Str(r.Data, "Id")) : r.BoatId != null && boats.Contains(r.BoatId))
    };
}));

// Cloud API: devices, app starts and connections (write-only logs) --------------------------------

api.MapPost("/DeviceService/v1/Devices/Add", async (HttpContext c) =>
{
    var user = (string)c.Items["user"];
    var body = await Body(c);
    if (body == null || string.IsNullOrEmpty(Sync.Str(body, "DeviceId"))) { return Error(400, "DeviceId is required."); }
    if (!string.IsNullOrEmpty(Sync.Str(body, "UserProfileId")) && Sync.Str(body, "UserProfileId") != user) { return Error(403, "The user does not match the token."); }
    body["UserProfileId"] = user;
    body["Added"] = DateTime.UtcNow.ToString("o");
    store.Write(s => s.Devices[Sync.Str(body, "DeviceId")] = body);
    return Results.Ok();
});
Func<HttpContext, Task<IResult>> AppLog(Func<State, List<JsonObject>> log) => async c =>
{
    var body = await Body(c);
    if (body?["Data"] is not JsonObject entry || string.IsNullOrEmpty(Sync.Str(entry, "DeviceId"))) { return Error(400, "Data.DeviceId is required."); }
    store.Write(s => { log(s).Add(entry); return 0; });
    return Results.Ok();
};
app.MapPost("/ApplicationStartService/v1/ApplicationStarts", AppLog(s => s.AppStarts));
app.MapPost("/ApplicationConnectionService/v1/ApplicationConnections", AppLog(s => s.AppConnections));

// Cloud API: dealer locator, fault decoder, update check ------------------------------------------

app.MapGet("/DealerLocatorService/v1/Dealers", (string lat, string @long, int? limit, int? offset, double? radius) =>
{
    if (!Lookup.TryLatLon(lat + "," + @long, out var la, out var lo)) { return Error(400, "lat and long are required."); }
    return Results.Json(data.Dealers(la, lo, radius ?? 100, Math.Max(0, offset ?? 0), Math.Clamp(limit ?? 20, 1, 100)));
});
app.MapGet("/DealerLocatorService/v1/Dealers/Special", () => Results.Json(data.SpecialDealers()));
app.MapGet("/DealerLocatorService/v1/Dealers/{id}", (string id) =>
{
    var dealer = data.Dealer(id);
    return dealer == null ? Error(404, $"Dealer {id} was not found.") : Results.Json(dealer);
});
api.MapGet("/FaultService/v2/Faults/Universal", (int faultId, int type, string language, string country) =>
    Results.Json(data.DecodeFault(true, faultId, type, null, language, country)));
api.MapGet("/FaultService/v2/Faults/Legacy", (int faultId, string software, string language, string country) =>
    Results.Json(data.DecodeFault(false, faultId, 0, software, language, country)));
app.MapGet("/UpdateService/v1/Updates/{build:int}", (int build) => Results.Json(data.Update(build)));

// Push registration ----------------------------------------------------------------------------------

app.MapPost("/api/MobileApp/device-registration", async (HttpContext c) =>
{
    var body = await Body(c);
    if (body == null) { return Error(400, "The request is invalid."); }
    if (!data.PushSecretAccepted(Sync.Str(body, "appSecret"))) { return Error(401, "Unknown app secret."); }
    if (!Guid.TryParse(Sync.Str(body, "installId"), out var installId) || string.IsNullOrEmpty(Sync.Str(body, "pushChannel"))
        || string.IsNullOrEmpty(Sync.Str(body, "platform")) || string.IsNullOrEmpty(Sync.Str(body, "appName")))
    {
        return Error(400, "appName, platform, installId and pushChannel are required.");
    }
    body.Remove("appSecret");
    body["registered"] = DateTime.UtcNow.ToString("o");
    store.Write(s => s.PushRegistrations[installId.ToString()] = body);
    return Results.Ok(new { installId });
});
app.MapPost("/api/MobileApp/read-receipt", async (HttpContext c, string token) =>
{
    var body = await Body(c);
    var id = body?["pushNotificationId"] is JsonValue v && v.TryGetValue<int>(out var n) ? n : 0;
    if (id == 0 || string.IsNullOrEmpty(token)) { return Error(400, "pushNotificationId and token are required."); }
    var installId = Sync.Str(body, "installId");
    if (installId != null && !(Guid.TryParse(installId, out var g) && store.Read(s => s.PushRegistrations.ContainsKey(g.ToString())))) { return Error(404, "Unknown installId."); }
    body["token"] = token;
    store.Write(s => { s.ReadReceipts.Add(body); return 0; });
    return Results.Ok();
});

// Maps web services ------------------------------------------------------------------------------------

app.MapGet("/maps/api/geocode/json", (string address, string latlng, string key) =>
    Results.Json(data.KeyAccepted(key) ? data.Geocode(address, latlng) : new { status = "REQUEST_DENIED", results = new JsonArray() }));
app.MapGet("/maps/api/place/nearbysearch/json", (string location, string type, string keyword, string pagetoken, string key) =>
    Results.Json(data.KeyAccepted(key) ? data.Nearby(location, type, keyword, pagetoken) : new { status = "REQUEST_DENIED", results = new JsonArray() }));
app.MapGet("/maps/api/place/details/json", (string placeid, string place_id, string fields, string key) =>
    Results.Json(data.KeyAccepted(key) ? data.Details(placeid ?? place_id, fields) : new { status = "REQUEST_DENIED" }));

// Weather -------------------------------------------------------------------------------------------------

app.MapGet("/premium/v1/weather.ashx", (string key, string q) =>
{
    object Fail(string msg) => new { data = new { error = new[] { new { msg } } } };
    if (!data.KeyAccepted(key)) { return Results.Json(Fail("API key has reached calls per day allowed limit or is invalid."), statusCode: 403); }
    if (!Lookup.TryLatLon(q, out var lat, out var lon)) { return Results.Json(Fail("Unable to find any matching weather location to the query submitted!"), statusCode: 400); }
    return Results.Json(data.Weather(lat, lon, DateTime.UtcNow) ?? Fail("No weather data is stored."));
});

// A new release of the app, as the store publishes it; for tests of the update check.
app.MapPost("/_stub/release", (AppRelease release) => { data.Publish(release); return Results.Ok(); });

// Read-back of the write-only logs, for tests.
app.MapGet("/_stub/logs", () => Results.Json(store.Read(s => JsonSerializer.SerializeToNode(new
{
    s.Devices, s.AppStarts, s.AppConnections, s.PushRegistrations, s.ReadReceipts
}))));

app.Run();

static async Task<JsonObject> Body(HttpContext c)
{
    try { return await JsonNode.ParseAsync(c.Request.Body, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject; }
    catch (JsonException) { return null; }
}

/// <summary>
/// The token is "local-&lt;userId&gt;". When VVM_SIGNIN_SECRET is set it must be
/// "local-&lt;userId&gt;.&lt;hex HMAC-SHA256 of userId keyed with the secret&gt;".
/// </summary>
static string TokenUser(string header)
{
    if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) { return null; }
    var token = header.Substring(7).Trim();
    if (!token.StartsWith("local-", StringComparison.Ordinal) || token.Length == 6) { return null; }
    var rest = token.Substring(6);
    var secret = Environment.GetEnvironmentVariable("VVM_SIGNIN_SECRET");
    if (string.IsNullOrEmpty(secret)) { return rest; }
    var dot = rest.LastIndexOf('.');
    if (dot <= 0) { return null; }
    var user = rest.Substring(0, dot);
    var expected = Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(user)));
    return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(rest.Substring(dot + 1))) ? user : null;
}
