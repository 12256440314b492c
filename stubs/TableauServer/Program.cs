// Stand-in for Tableau Server: it answers the REST calls the Tableau engine makes (sign-in with a
// user name and password, a personal access token or a connected-app JWT; a workbook with its
// views; the site's views; a view's data as CSV, filtered by vf_ parameters; a view's image;
// groups, group users and users) from its data folder: server.json, and views/<view id>.csv and
// .png. It is not Tableau Server: one flat user list, no permissions, no paging beyond one page.
// Start: dotnet run --project stubs/TableauServer --urls http://127.0.0.1:5101
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.VisualBasic.FileIO;

var app = WebApplication.Create(args);
string dataDir = app.Configuration["data"] ?? Path.Combine(app.Environment.ContentRootPath, "data");
var data = JsonSerializer.Deserialize<ServerData>(File.ReadAllText(Path.Combine(dataDir, "server.json")),
    new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
var sessions = new ConcurrentDictionary<string, string>();
XNamespace ns = "http://tableau.com/api";

IResult Xml(params object[] content) => Results.Content(new XElement(ns + "tsResponse", content).ToString(), "application/xml");
XElement View(ViewInfo v) => new(ns + "view", new XAttribute("id", v.Id), new XAttribute("name", v.Name), new XAttribute("contentUrl", v.ContentUrl));
XElement Users(IEnumerable<User> users) => new(ns + "users", users.Select(u => new XElement(ns + "user",
    new XAttribute("id", u.Id), new XAttribute("name", u.Name), new XAttribute("email", u.Email))));
ViewInfo? FindView(string id) => data.Workbooks.SelectMany(w => w.Views).FirstOrDefault(v => v.Id == id);

app.MapPost("/api/{version}/auth/signin", async (HttpRequest request) =>
{
    var credentials = XElement.Parse(await new StreamReader(request.Body).ReadToEndAsync()).Descendants("credentials").Single();
    string? Attr(string name) => (string?)credentials.Attribute(name);
    var site = data.Sites.FirstOrDefault(s => s.ContentUrl == (string?)credentials.Element("site")?.Attribute("contentUrl"));
    string? userName = Attr("jwt") is string jwt ? JwtUser(jwt)
        : Attr("personalAccessTokenName") is string pat ? data.Pats.FirstOrDefault(p => p.Name == pat && p.Secret == Attr("personalAccessTokenSecret"))?.User
        : data.Users.FirstOrDefault(u => u.Name == Attr("name") && u.Password == Attr("password"))?.Name;
    var user = data.Users.FirstOrDefault(u => u.Name == userName);
    if (site == null || user == null)
    {
        return Results.Unauthorized();
    }
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    // Tokens stay valid for the life of the process, and no sign-out route is served. Tableau
    // Server expires its session tokens.
    sessions[token] = site.Id;
    return Xml(new XElement(ns + "credentials", new XAttribute("token", token),
        new XElement(ns + "site", new XAttribute("id", site.Id), new XAttribute("contentUrl", site.ContentUrl)),
        new XElement(ns + "user", new XAttribute("id", user.Id))));
});

var siteApi = app.MapGroup("/api/{version}/sites/{siteId}").AddEndpointFilter(async (context, next) =>
{
    var http = context.HttpContext;
    bool signedIn = sessions.TryGetValue(http.Request.Headers["X-Tableau-Auth"].ToString(), out string? siteId)
        && siteId == (string?)http.Request.RouteValues["siteId"];
    return signedIn ? await next(context) : Results.Unauthorized();
});

siteApi.MapGet("/workbooks/{id}", (string id) => data.Workbooks.FirstOrDefault(w => w.Id == id) is Workbook w
    ? Xml(new XElement(ns + "workbook", new XAttribute("id", w.Id), new XAttribute("name", w.Name), new XAttribute("contentUrl", w.ContentUrl),
        new XElement(ns + "views", w.Views.Select(View))))
    : Results.NotFound());

// Views from every workbook are listed whatever the siteId in the route. Tableau Server lists only
// the signed-in site's views.
siteApi.MapGet("/views", () => Xml(new XElement(ns + "views", data.Workbooks.SelectMany(w => w.Views).Select(View))));

siteApi.MapGet("/views/{id}/data", (string id, HttpRequest request) =>
{
    if (FindView(id) == null)
    {
        return Results.NotFound();
    }
    string[] lines = File.ReadAllLines(Path.Combine(dataDir, "views", id + ".csv"));
    string[] header = Fields(lines[0]);
    var filters = request.Query.Where(q => q.Key.StartsWith("vf_") && Array.IndexOf(header, q.Key[3..]) >= 0)
        .Select(q => (Column: Array.IndexOf(header, q.Key[3..]), Values: q.Value.ToString().Split(','))).ToList();
    var rows = lines.Skip(1).Where(line => filters.All(f => f.Values.Contains(Fields(line)[f.Column])));
    return Results.Text(string.Join("\n", rows.Prepend(lines[0])) + "\n", "text/csv");
});

siteApi.MapGet("/views/{id}/image", (string id) => FindView(id) == null ? Results.NotFound()
    : Results.File(File.ReadAllBytes(Path.Combine(dataDir, "views", id + ".png")), "image/png"));

siteApi.MapGet("/groups", () => Xml(new XElement(ns + "groups", data.Groups.Select(g =>
    new XElement(ns + "group", new XAttribute("id", g.Id), new XAttribute("name", g.Name))))));

siteApi.MapGet("/groups/{id}/users", (string id) => data.Groups.FirstOrDefault(g => g.Id == id) is Group g
    ? Xml(Users(data.Users.Where(u => g.Users.Contains(u.Name))))
    : Results.NotFound());

siteApi.MapGet("/users", () => Xml(Users(data.Users)));

app.Run();

// The JWT's user when its connected app (iss, kid) is known, its HS256 signature holds and it has
// not expired; otherwise null.
string? JwtUser(string jwt)
{
    string[] parts = jwt.Split('.');
    static byte[] Decode(string part) => Convert.FromBase64String(part.Replace('-', '+').Replace('_', '/').PadRight((part.Length + 3) / 4 * 4, '='));
    var header = JsonNode.Parse(Decode(parts[0]))!;
    var payload = JsonNode.Parse(Decode(parts[1]))!;
    // Only iss, kid, exp and the HS256 signature are checked. Tableau Server also requires the
    // aud, scp and jti claims.
    var connectedApp = data.ConnectedApps.FirstOrDefault(a => a.ClientId == (string?)header["iss"] && a.SecretId == (string?)header["kid"]);
    if (connectedApp == null || (long)payload["exp"]! < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
    {
        return null;
    }
    byte[] signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(connectedApp.Secret), Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]));
    return CryptographicOperations.FixedTimeEquals(signature, Decode(parts[2])) ? (string?)payload["sub"] : null;
}

static string[] Fields(string line)
{
    using var parser = new TextFieldParser(new StringReader(line)) { HasFieldsEnclosedInQuotes = true };
    parser.SetDelimiters(",");
    return parser.ReadFields() ?? [];
}

record Site(string Id, string ContentUrl);
record User(string Id, string Name, string Password, string Email);
record Pat(string Name, string Secret, string User);
record ConnectedApp(string ClientId, string SecretId, string Secret);
record Group(string Id, string Name, string[] Users);
record ViewInfo(string Id, string Name, string ContentUrl);
record Workbook(string Id, string Name, string ContentUrl, ViewInfo[] Views);
record ServerData(Site[] Sites, User[] Users, Pat[] Pats, ConnectedApp[] ConnectedApps, Group[] Groups, Workbook[] Workbooks);
