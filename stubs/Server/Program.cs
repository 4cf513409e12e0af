// Stand-in for the school's web API and sign-in server (not the real one): a plain OAuth2
// authorization-code + PKCE sign-in and the API routes the app calls, answered from
// data.json beside the assembly. Tokens live in memory only.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace NorvoTro.Server;

public class Program
{
    public static void Main(string[] args) => ServerApp.Build(args).Run();
}

public static class ServerApp
{
    record Code(string Person, string Challenge, string RedirectUri, string Scope, DateTime Expires);
    record Token(string Person, string Scope, DateTime Expires);

    static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>A string property of a JSON object, or null.</summary>
    static string S(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    static string[] Strings(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array
            ? v.EnumerateArray().Select(x => x.GetString()).ToArray() : Array.Empty<string>();

    static DateTime Date(JsonElement e, string name) => DateTime.Parse(S(e, name), CultureInfo.InvariantCulture);

    static string NewToken() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// Builds the server; "--urls" picks the address (127.0.0.1:0 for a free port, read it from
    /// app.Urls after StartAsync). Settings are read at each request from app.Configuration:
    /// SignInPerson (default the first person in the data) and TokenLifetime (seconds, default 3600).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
        });
        var app = builder.Build();

        var root = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))).RootElement;
        JsonElement[] List(string name) => root.GetProperty(name).EnumerateArray().ToArray();
        var people = List("people");
        var lessons = List("lessons");
        var feeds = List("feeds");
        var profiles = List("profiles");
        // A person's entry in one of the per-person sections (roles, classes, courses, planning).
        JsonElement Of(string section, string id) => root.GetProperty(section).TryGetProperty(id, out var v) ? v : default;
        object ListOf(string section, string id) => Of(section, id) is { ValueKind: JsonValueKind.Array } v ? v : Array.Empty<object>();
        JsonElement Person(string id) => people.FirstOrDefault(p => Eq(S(p, "Id"), id));
        JsonElement Teacher(string abbreviation) => people.FirstOrDefault(p => S(p, "PersonalTitle") is string t && Eq(t, abbreviation));
        bool Found(JsonElement e) => e.ValueKind != JsonValueKind.Undefined;

        var codes = new ConcurrentDictionary<string, Code>();
        var accessTokens = new ConcurrentDictionary<string, Token>();
        var refreshTokens = new ConcurrentDictionary<string, Token>();
        IResult Error(string error) => Results.BadRequest(new { error });

        // ---- Sign-in ----
        app.MapGet("/connect/authorize", (HttpRequest req) =>
        {
            var q = req.Query;
            string redirect = q["redirect_uri"], state = q["state"], challenge = q["code_challenge"], scope = q["scope"];
            // client_id is never read, so a request naming any client, or none, is accepted,
            // though OAuth2 requires it.
            if (string.IsNullOrEmpty(redirect) || q["response_type"] != "code") return Error("invalid_request");
            if (!string.IsNullOrEmpty(challenge) && q["code_challenge_method"] != "S256") return Error("invalid_request");
            // No sign-in page is shown: the code goes straight to the configured person, or the
            // first in the data, where an OAuth2 server would have the user sign in first.
            var id = app.Configuration["SignInPerson"];
            var person = string.IsNullOrEmpty(id) ? people[0] : Person(id);
            string answer;
            if (!Found(person)) answer = "error=access_denied";
            else
            {
                var code = NewToken();
                codes[code] = new Code(S(person, "Id"), string.IsNullOrEmpty(challenge) ? null : challenge, redirect,
                    string.IsNullOrEmpty(scope) ? "openid" : scope, DateTime.UtcNow.AddMinutes(5));
                answer = "code=" + code;
            }
            if (!string.IsNullOrEmpty(state)) answer += "&state=" + Uri.EscapeDataString(state);
            return Results.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + answer);
        });

        app.MapPost("/connect/token", async (HttpRequest req) =>
        {
            if (!req.HasFormContentType) return Error("invalid_request");
            var form = await req.ReadFormAsync();
            string person, scope;
            switch (form["grant_type"].ToString())
            {
                case "authorization_code":
                    string verifier = form["code_verifier"], redirect = form["redirect_uri"];
                    // Codes are single-use: taken out even when the exchange then fails.
                    if (!codes.TryRemove(form["code"].ToString(), out var c) || c.Expires < DateTime.UtcNow || c.Challenge == null
                        || string.IsNullOrEmpty(verifier) || (!string.IsNullOrEmpty(redirect) && redirect != c.RedirectUri)
                        || Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) != c.Challenge)
                        return Error("invalid_grant");
                    (person, scope) = (c.Person, c.Scope);
                    break;
                case "refresh_token":
                    // Rotated: the old refresh token is spent.
                    if (!refreshTokens.TryRemove(form["refresh_token"].ToString(), out var r)) return Error("invalid_grant");
                    (person, scope) = (r.Person, r.Scope);
                    break;
                default:
                    return Error("unsupported_grant_type");
            }
            var lifetime = app.Configuration.GetValue("TokenLifetime", 3600);
            var now = DateTimeOffset.UtcNow;
            var access = NewToken();
            var refresh = NewToken();
            accessTokens[access] = new Token(person, scope, now.UtcDateTime.AddSeconds(lifetime));
            refreshTokens[refresh] = new Token(person, scope, DateTime.MaxValue);
            // An unsigned JWT: nothing checks it, the app only keeps it.
            var claims = new { iss = $"{req.Scheme}://{req.Host}", sub = person, name = S(Person(person), "DisplayName"),
                iat = now.ToUnixTimeSeconds(), exp = now.AddSeconds(lifetime).ToUnixTimeSeconds() };
            var idToken = Base64Url.EncodeToString("{\"alg\":\"none\",\"typ\":\"JWT\"}"u8) + "." +
                          Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(claims)) + ".";
            return Results.Json(new { access_token = access, id_token = idToken, refresh_token = refresh,
                expires_in = lifetime, token_type = "Bearer", scope });
        });

        // ---- API: every route needs a valid access token; the signed-in person goes into Items ----
        var api = app.MapGroup("").AddEndpointFilter(async (ctx, next) =>
        {
            var http = ctx.HttpContext;
            var header = http.Request.Headers.Authorization.ToString();
            if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                && accessTokens.TryGetValue(header[7..].Trim(), out var token) && token.Expires > DateTime.UtcNow)
            {
                http.Items["person"] = token.Person;
                return await next(ctx);
            }
            http.Response.Headers.WWWAuthenticate = "Bearer";
            return Results.Unauthorized();
        });
        string Me(HttpContext c) => (string)c.Items["person"];
        string Resolve(HttpContext c, string id) => Eq(id, "me") ? Me(c) : id;

        api.MapGet("/people", () => people);
        api.MapGet("/people/{id}", (HttpContext c, string id) =>
            Person(Resolve(c, id)) is var p && Found(p) ? Results.Ok(p) : Results.NotFound());
        api.MapGet("/permissions/roles", (HttpContext c) => ListOf("roles", Me(c)));
        api.MapPost("/permissions/picture_token", () => Results.Json(NewToken()));

        // ---- Schedules ----
        bool InClass(JsonElement lesson, string name) => Strings(lesson, "Classes").Any(x => Eq(x, name));
        Func<JsonElement, bool> Matcher(string kind, string name) => kind.ToLowerInvariant() switch
        {
            "class" => l => InClass(l, name),
            "room" => l => Eq(S(l, "Room"), name),
            "subject" => l => Eq(S(l, "Subject"), name),
            "teacher" => l => Eq(S(l, "TeacherAbbreviation"), name),
            _ => null,
        };
        // A person's own lessons: those naming their class (students) or their abbreviation (teachers).
        IEnumerable<JsonElement> LessonsOf(JsonElement person)
        {
            var cls = Of("classes", S(person, "Id")) is { ValueKind: JsonValueKind.String } v ? v.GetString() : null;
            var abbreviation = S(person, "PersonalTitle");
            return lessons.Where(l => (cls != null && InClass(l, cls)) || (abbreviation != null && Eq(S(l, "TeacherAbbreviation"), abbreviation)));
        }
        IResult Schedule(string title, IEnumerable<JsonElement> matches)
        {
            var data = matches.ToArray();
            var days = data.Select(l => Date(l, "Start").Date).Distinct().ToArray();
            var abbreviations = data.Select(l => S(l, "TeacherAbbreviation")).Where(a => a != null).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var teachers = people.Where(p => S(p, "PersonalTitle") is string t && abbreviations.Contains(t)).ToArray();
            var start = days.Length > 0 ? days.Min() : DateTime.Today;
            return Results.Ok(new { Title = title, Data = data, Teachers = teachers,
                Start = start.ToString("s", CultureInfo.InvariantCulture), NumberOfDays = days.Length });
        }

        api.MapGet("/schedule/me", (HttpContext c) => Schedule("My schedule", LessonsOf(Person(Me(c)))));
        api.MapGet("/schedule/{kind}/{name}", (HttpContext c, string kind, string name) =>
        {
            if (Eq(kind, "user"))
            {
                var person = Person(Resolve(c, name));
                return Found(person) ? Schedule("Schedule " + S(person, "DisplayName"), LessonsOf(person)) : Results.NotFound();
            }
            var match = Matcher(kind, name);
            if (match == null) return Results.NotFound();
            var title = Eq(kind, "teacher") ? S(Teacher(name), "DisplayName") ?? name : name;
            return Schedule("Schedule " + title, lessons.Where(match));
        });
        api.MapGet("/schedule/autocomplete", () =>
        {
            IEnumerable<object> Names(string kind, IEnumerable<string> names, Func<string, string> describe) =>
                names.Where(n => !string.IsNullOrEmpty(n)).Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                    .Select(n => new { Name = n, Kind = kind, Description = describe(n) });
            return Names("Class", lessons.SelectMany(l => Strings(l, "Classes")), _ => "Class")
                .Concat(Names("Room", lessons.Select(l => S(l, "Room")), _ => "Room"))
                .Concat(Names("Subject", lessons.Select(l => S(l, "Subject")), _ => "Subject"))
                .Concat(Names("Teacher", lessons.Select(l => S(l, "TeacherAbbreviation")), n => S(Teacher(n), "DisplayName") ?? "Teacher"))
                .Concat(Names("User", people.Select(p => S(p, "Id")), n => S(Person(n), "DisplayName")))
                .ToArray();
        });

        // ---- News, courses, planning, profiles ----
        api.MapGet("/newsfeeds/{type}", (string type, int? items) =>
        {
            var feed = feeds.FirstOrDefault(f => Eq(S(f, "Id"), type));
            if (!Found(feed)) return Results.NotFound();
            var newest = feed.GetProperty("Items").EnumerateArray().OrderByDescending(i => Date(i, "PubDate"))
                .Take(Math.Max(0, items ?? int.MaxValue)).ToArray();
            return Results.Ok(new { Id = S(feed, "Id"), Url = S(feed, "Url"), Title = S(feed, "Title"), Items = newest });
        });
        api.MapGet("/canvas/courses", (HttpContext c) => ListOf("courses", Me(c)));
        api.MapGet("/planning/{user}", (HttpContext c, string user) =>
            Person(Resolve(c, user)) is var p && Found(p) ? Results.Ok(ListOf("planning", S(p, "Id"))) : Results.NotFound());
        api.MapGet("/sharepoint/search", (string query, bool? students) =>
        {
            var words = (query ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            bool IsStudent(JsonElement profile) => Strings(Person(S(profile, "Username")), "Affiliations").Any(a => Eq(a, "student"));
            IEnumerable<string> Texts(JsonElement p) =>
                new[] { S(p, "DisplayName"), S(p, "Department"), S(p, "Title") }.Concat(Strings(p, "Skills")).Concat(Strings(p, "Interests"));
            return profiles.Where(p => (students == true || !IsStudent(p))
                && words.Any(w => Texts(p).Any(t => t != null && t.Contains(w, StringComparison.OrdinalIgnoreCase)))).ToArray();
        });
        return app;
    }
}
