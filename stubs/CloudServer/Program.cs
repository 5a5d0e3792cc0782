// Stand-in for the launcher's cloud API, installer file host, media host and avatar model host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

/// <summary>
/// Builds an ASP.NET Core minimal-API app over a Store read from data.json beside the executable,
/// with accounts and tokens replaced by the state file's when that file exists. Each /api/{name}/
/// route answers HTTP 200 with a status, message and data envelope. Routes that need a token look
/// up the access-token query value and reply "Invalid access token" when it matches no account.
/// Each handler runs under a lock on the store, and when a state file is named the store is saved
/// after every handler call, failures included. Private events (type 2) are listed or opened only
/// after the account has redeemed their invite code. Other routes serve version.conf text per
/// channel, files from the media folder, an avatar's outfit gender as JSON or its .glb model, and a
/// fixed HTML page at the root.
/// </summary>
public static class CloudServer
{
    static readonly JsonSerializerOptions Out = new JsonSerializerOptions { PropertyNamingPolicy = null };

    public static void Main(string[] args) => Build(args).Run();

    public static Store Data(this WebApplication app) => app.Services.GetRequiredService<Store>();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information); // keeps "Now listening on: <url>"
        builder.Services.Configure<ConsoleLifetimeOptions>(o => o.SuppressStatusMessages = true);
        var state = builder.Configuration["state-file"]; // --state-file FILE keeps the accounts across restarts
        builder.Services.AddSingleton(Store.Load(Path.Combine(AppContext.BaseDirectory, "data.json"), state));
        var app = builder.Build();
        var store = app.Data();
        var root = app.Environment.ContentRootPath;

        // Every /api answer: 200 with {status, message, data}; a handler returning a string is an error message.
        void Api(string method, string name, bool needsToken, Func<Account, HttpRequest, IFormCollection, object> handler)
        {
            app.MapMethods("/api/" + name + "/", new[] { method }, async (HttpRequest req) =>
            {
                var form = req.HasFormContentType ? await req.ReadFormAsync() : FormCollection.Empty;
                Account acc = null;
                if (needsToken && (acc = store.ByToken(req.Query["access-token"])) == null)
                    return Envelope(false, "Invalid access token", null);
                object result;
                lock (store)
                {
                    result = handler(acc, req, form);
                    if (state != null) store.Save(state);
                }
                return result is Failure f ? Envelope(false, f.Message, null) : result is Success s ? Envelope(true, s.Message, s.Data) : Envelope(true, "", result);
            });
        }

        Api("POST", "fetchtoken", false, (_, req, form) =>
        {
            var acc = store.Find(form["username"]);
            if (acc == null || acc.Password == null || acc.Password != form["password"].ToString())
                return new Failure("Invalid username or password");
            return new Dictionary<string, string> { ["token"] = store.NewToken(acc) };
        });

        Api("POST", "fetchguesttoken", false, (_, req, form) =>
        {
            string first = form["first_name"].ToString().Trim(), last = form["last_name"].ToString().Trim();
            if (first.Length == 0) return new Failure("First name is required");
            var acc = store.Add(new Account { FirstName = first, LastName = last, Guest = true });
            return new Dictionary<string, string> { ["token"] = store.NewToken(acc) };
        });

        Api("POST", "register", false, (_, req, form) =>
        {
            string email = form["email"].ToString().Trim(), password = form["password"].ToString(), first = form["first_name"].ToString().Trim();
            if (email.Length == 0) return new Failure("E-mail is required");
            if (password.Length == 0) return new Failure("Password is required");
            if (first.Length == 0) return new Failure("First name is required");
            if (store.Accounts.Any(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)))
                return new Failure("A user with this e-mail already exists");
            var username = form["username"].ToString().Trim();
            store.Add(new Account { Email = email, Username = username.Length > 0 ? username : email, Password = password, FirstName = first, LastName = form["last_name"].ToString().Trim() });
            return new Success("Registration successful", null);
        });

        Api("GET", "profile", true, (acc, req, form) => acc.Profile());

        Api("GET", "exhibitions", true, (acc, req, form) =>
            store.Events.Where(e => store.Visible(acc, e)).OrderBy(e => e.Id)
                .Select(e => new { id = e.Id, name = e.Name, type = e.Type, description = e.Description }).ToList());

        Api("GET", "exhibitiondata", true, (acc, req, form) =>
        {
            var ev = int.TryParse(req.Query["id"], out var id) ? store.Events.FirstOrDefault(e => e.Id == id) : null;
            return ev != null && store.Visible(acc, ev) ? store.Full(acc, ev) : new Failure("Exhibition not found");
        });

        Api("GET", "exhibitiondatabycode", true, (acc, req, form) =>
        {
            var code = req.Query["code"].ToString().Trim();
            var ev = store.Events.FirstOrDefault(e => code.Length > 0 && string.Equals(e.InviteCode, code, StringComparison.OrdinalIgnoreCase));
            if (ev == null) return new Failure("Invalid invite code");
            acc.Redeemed.Add(ev.Id);
            return store.Full(acc, ev);
        });

        Api("GET", "exhibitiondatabyhash", true, (acc, req, form) =>
        {
            var hash = req.Query["link_hash"].ToString().Trim();
            var ev = store.Events.FirstOrDefault(e => hash.Length > 0 && e.LinkHash == hash);
            return ev == null ? new Failure("Event link is not valid") : (object)new { id = ev.Id, invite_code = ev.InviteCode };
        });

        Api("POST", "updateavatar", true, (acc, req, form) =>
        {
            if (!form.ContainsKey("data")) return new Failure("No avatar data sent");
            acc.AvatarData = form["data"].ToString();
            return new Success("Avatar updated", null);
        });

        foreach (var (name, isVisit) in new[] { ("visit", true), ("leave", false) })
            Api("POST", name, true, (acc, req, form) =>
            {
                if (!int.TryParse(form["id"], out var id) || !store.Events.Any(e => e.Id == id && store.Visible(acc, e)))
                    return new Failure("Exhibition not found");
                (isVisit ? acc.Visits : acc.Leaves).Add(id);
                return new Success(isVisit ? "Visit recorded" : "Leave recorded", null);
            });

        app.MapGet("/files/{channel}/launcher/version.conf", (string channel) =>
            store.Versions.TryGetValue(channel, out var v) ? Results.Text(v, "text/plain") : Results.NotFound());

        var types = new FileExtensionContentTypeProvider();
        app.MapGet("/media/{file}", (string file) =>
        {
            var path = Path.Combine(root, "media", Path.GetFileName(file));
            if (!File.Exists(path)) return Results.NotFound();
            return Results.File(File.ReadAllBytes(path), types.TryGetContentType(path, out var t) ? t : "application/octet-stream");
        });

        app.MapGet("/avatars/{file}", (string file) =>
        {
            file = Path.GetFileName(file);
            var avatar = store.Avatars.FirstOrDefault(a => a.Id == Path.GetFileNameWithoutExtension(file));
            if (avatar == null) return Results.NotFound();
            if (Path.GetExtension(file) == ".json")
                return Results.Json(new Dictionary<string, string> { ["outfitGender"] = avatar.Gender }, Out);
            var path = Path.Combine(root, "avatars", avatar.Id + ".glb");
            return Path.GetExtension(file) == ".glb" && File.Exists(path) ? Results.File(File.ReadAllBytes(path), "model/gltf-binary") : Results.NotFound();
        });

        app.MapGet("/", () => Results.Content("<html>avatar editor</html>", "text/html"));
        return app;
    }

    static IResult Envelope(bool status, string message, object data) =>
        Results.Json(new { status, message, data }, Out);

    record Failure(string Message);
    record Success(string Message, object Data);
}

public class Account
{
    public string Email { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string AvatarData { get; set; }
    public bool Guest { get; set; }
    public HashSet<int> Redeemed { get; } = new HashSet<int>();  // event ids whose invite code this account used
    public List<int> Visits { get; } = new List<int>();          // event ids sent to /api/visit/, in order
    public List<int> Leaves { get; } = new List<int>();          // event ids sent to /api/leave/, in order

    // Field names as the launcher's UserProfile reads them.
    public Dictionary<string, string> Profile()
    {
        var p = new[] { "first_name", "surname", "last_name", "phone", "organization", "job_post", "country", "city", "photo_url", "about", "avatar_data", "email", "web", "discord", "twitter", "facebook", "instagram", "youtube", "linkedin" }
            .ToDictionary(k => k, k => "");
        p["first_name"] = FirstName ?? "";
        p["last_name"] = LastName ?? "";
        p["email"] = Email ?? "";
        p["avatar_data"] = AvatarData ?? "";
        return p;
    }
}

public class Event
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int Type { get; set; }           // 0 NONE, 1 Public, 2 Private, 3 Demo
    public string Description { get; set; }
    public List<int> Locations { get; set; } = new List<int>();
    public int AccessLevel { get; set; }    // 0 visitor, 1 Admin, 2 Speaker, 3 GrandMaster
    public string Image { get; set; }
    public string InviteCode { get; set; }
    public string LinkHash { get; set; }
}

public class AvatarInfo
{
    public string Id { get; set; }
    public string Gender { get; set; }
}

public class Store
{
    public Dictionary<string, string> Versions { get; set; } = new Dictionary<string, string>();
    public string MediaUrl { get; set; }
    public string NoImageUrl { get; set; }
    public List<Account> Accounts { get; set; } = new List<Account>();
    public List<AvatarInfo> Avatars { get; set; } = new List<AvatarInfo>();
    public List<Event> Events { get; set; } = new List<Event>();
    [JsonIgnore] public Dictionary<string, Account> Tokens { get; } = new Dictionary<string, Account>();

    static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate };

    // The data file, then the accounts and tokens of the state file when there is one.
    public static Store Load(string path, string state = null)
    {
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), Options);
        if (!File.Exists(state)) return store;
        var saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(state), Options);
        store.Accounts = saved.Accounts;
        foreach (var (token, index) in saved.Tokens) store.Tokens[token] = store.Accounts[index];
        return store;
    }

    public void Save(string state) => File.WriteAllText(state, JsonSerializer.Serialize(
        new Saved { Accounts = Accounts, Tokens = Tokens.ToDictionary(t => t.Key, t => Accounts.IndexOf(t.Value)) }, Options));

    class Saved
    {
        public List<Account> Accounts { get; set; }
        public Dictionary<string, int> Tokens { get; set; }
    }

    // Sign-in name: the username or the e-mail, case-insensitive; guests have neither.
    public Account Find(string login) => string.IsNullOrWhiteSpace(login) ? null : Accounts.FirstOrDefault(a =>
        string.Equals(a.Username, login.Trim(), StringComparison.OrdinalIgnoreCase) || string.Equals(a.Email, login.Trim(), StringComparison.OrdinalIgnoreCase));

    public Account ByToken(string token)
    {
        lock (this) return token != null && Tokens.TryGetValue(token, out var acc) ? acc : null;
    }

    public Account Add(Account acc) { Accounts.Add(acc); return acc; }

    public string NewToken(Account acc)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
        Tokens[token] = acc;
        return token;
    }

    public bool Visible(Account acc, Event e) => e.Type != 2 || acc.Redeemed.Contains(e.Id);

    public object Full(Account acc, Event e) => new
    {
        id = e.Id, name = e.Name, type = e.Type, description = e.Description, locations = e.Locations,
        current_user_access_level = e.AccessLevel,
        img_url = string.IsNullOrEmpty(e.Image) ? NoImageUrl : MediaUrl + e.Image,
    };
}
