// Stand-in for the cloud gateway and its identity provider, in one small app on this machine.
// Its state - one account, its buildings, each building's outdoor temperature and devices - loads
// at start from data.json beside it (or the file named by --data) and changes only through the
// gateway's writes, or through a test reaching `state` directly under `sState`.
using System.Text.Json.Nodes;

public static class TekmarCloudServer
{
    public static JsonObject state = new JsonObject();
    public static readonly HashSet<string> accessTokens = new HashSet<string>();
    public static readonly HashSet<string> refreshTokens = new HashSet<string>();
    public static readonly object sState = new object();

    public static WebApplication Build(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        string file = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");

        lock (sState)
            state = JsonNode.Parse(File.ReadAllText(file))!.AsObject();

        WebApplication app = builder.Build();

        // Identity: a right email and password, or a refresh token issued here, gets new tokens.
        app.MapPost("/{tenant}/{policy}/oauth2/v2.0/token", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();

            lock (sState)
            {
                bool granted = form["grant_type"].ToString() switch
                {
                    "password" => form["username"].ToString() == (string?)state["account"]?["email"] && form["password"].ToString() == (string?)state["account"]?["password"],
                    "refresh_token" => refreshTokens.Contains(form["refresh_token"].ToString()),
                    _ => false
                };

                if (!granted)
                    return Results.Json(new { error = "invalid_grant", error_description = "The email, password or refresh token was not accepted." }, statusCode: 400);

                string access = Guid.NewGuid().ToString("N");
                string refresh = Guid.NewGuid().ToString("N");
                accessTokens.Add(access);
                refreshTokens.Add(refresh);

                return Results.Json(new { access_token = access, refresh_token = refresh, token_type = "Bearer", expires_in = 3600 });
            }
        });

        // Gateway: the buildings, an online building's lastMessageDate being the time of the answer.
        app.MapGet("/api/Building", (HttpRequest request) => answer(request, () => new JsonArray(buildings().Select(b => (JsonNode)new JsonObject
        {
            ["uid"] = b["uid"]?.DeepClone(),
            ["name"] = b["name"]?.DeepClone(),
            ["connectionStatus"] = b["connectionStatus"]?.DeepClone(),
            ["lastMessageDate"] = (string?)b["connectionStatus"] == "Online" ? DateTime.UtcNow.ToString("o") : b["lastMessageDate"]?.DeepClone()
        }).ToArray())));

        app.MapGet("/api/Device/{uid}/systems", (HttpRequest request, string uid) => answer(request, () =>
            building(uid) is JsonObject b ? new JsonObject { ["outdoorTemperature"] = b["outdoorTemperature"]?.DeepClone() } : null));

        // A building without a device list has no tree.
        app.MapGet("/api/Device/{uid}/tree", (HttpRequest request, string uid) => answer(request, () =>
            building(uid)?["devices"] is JsonArray devices ? new JsonArray(devices.Select(d => (JsonNode)new JsonObject { ["address"] = d?["address"]?.DeepClone() }).ToArray()) : null));

        app.MapGet("/api/Device/{uid}", (HttpRequest request, string uid, string snowMeltAddress) => answer(request, () => device(uid, snowMeltAddress)?.DeepClone()));

        // A write: melt sets rawData.melt.value, mode the document's mode, any other property data.P.value.
        app.MapPut("/api/Device/{uid}", async (HttpRequest request, string uid, string snowMeltAddress, string property) =>
        {
            string value = await new StreamReader(request.Body).ReadToEndAsync();

            return answer(request, () =>
            {
                JsonObject? found = device(uid, snowMeltAddress);
                JsonObject? section = property == "melt" ? found?["rawData"]?["melt"] as JsonObject : found?["data"]?[property] as JsonObject;

                if (property == "mode" && found != null)
                    found["mode"] = value;
                else if (section != null)
                    section["value"] = property == "melt" ? (value == "Snow melt" ? "1" : "0") : value;
                else
                    return null;

                return new JsonObject();
            });
        });

        return app;
    }

    // 401 without a token issued here, 404 when read finds nothing, else its JSON.
    private static IResult answer(HttpRequest request, Func<JsonNode?> read)
    {
        string header = request.Headers.Authorization.ToString();

        lock (sState)
        {
            if (!header.StartsWith("Bearer ") || !accessTokens.Contains(header.Substring(7)))
                return Results.Unauthorized();

            JsonNode? found = read();
            return found == null ? Results.NotFound() : Results.Json(found);
        }
    }

    private static IEnumerable<JsonObject> buildings()
    {
        return (state["buildings"] as JsonArray ?? new JsonArray()).OfType<JsonObject>();
    }

    private static JsonObject? building(string uid)
    {
        return buildings().FirstOrDefault(b => (string?)b["uid"] == uid);
    }

    private static JsonObject? device(string uid, string address)
    {
        return (building(uid)?["devices"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(d => (string?)d["address"] == address);
    }
}
