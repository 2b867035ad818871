// Stand-in for the sign-in service (Firebase Authentication's REST API, under the emulator paths
// that FIREBASE_AUTH_EMULATOR_HOST points at) and the game's backend API (baseApiUrl /api), with
// the game's WebSocket server in GameServer.cs.
// Usage: Server [--user EMAIL:PASSWORD:NAME[:student]]... [--urls URL]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

Accounts accounts = new Accounts();
List<string> hostArgs = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--user" && i + 1 < args.Length)
    {
        string[] parts = args[++i].Split(':');
        if (parts.Length < 3 || parts.Length > 4 || (parts.Length == 4 && parts[3] != "student"))
        {
            Console.Error.WriteLine("--user takes EMAIL:PASSWORD:NAME or EMAIL:PASSWORD:NAME:student, not " + args[i]);
            return 2;
        }
        Account seeded = accounts.Add(parts[0], parts[1], parts[2], parts.Length == 4);
        Console.WriteLine(seeded == null ? "user " + parts[0] + " given twice" : "user " + parts[0] + " has localId " + seeded.LocalId);
    }
    else
    {
        hostArgs.Add(args[i]);
    }
}
if (!hostArgs.Any(a => a.StartsWith("--urls")))
{
    hostArgs.Add("--urls");
    hostArgs.Add("http://127.0.0.1:5080");
}

WebApplicationBuilder builder = WebApplication.CreateBuilder(hostArgs.ToArray());
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
WebApplication app = builder.Build();
GameServer gameServer = new GameServer(accounts, app.Lifetime.ApplicationStopping);
app.UseWebSockets();

app.MapGet("/health", () => "ok");

// Sign-in service.
app.MapPost("/identitytoolkit.googleapis.com/v1/accounts:signInWithPassword", async (HttpRequest request) =>
{
    JsonElement body = Json.Parse(await Json.ReadBody(request));
    string email = Json.Text(body, "email");
    string password = Json.Text(body, "password");
    // Any email containing '@' passes this check here. Firebase Authentication rejects more
    // malformed addresses as INVALID_EMAIL, so such text can reach EMAIL_NOT_FOUND here instead.
    if (!email.Contains('@'))
    {
        return GoogleError("INVALID_EMAIL");
    }
    if (password == "")
    {
        return GoogleError("MISSING_PASSWORD");
    }
    Account account = accounts.Find(email);
    if (account == null)
    {
        return GoogleError("EMAIL_NOT_FOUND");
    }
    if (account.Password != password)
    {
        return GoogleError("INVALID_PASSWORD");
    }
    Grant grant = accounts.Issue(account);
    // This reply lacks the registered and kind fields that Firebase Authentication's
    // signInWithPassword response carries. Its expiresIn of 3600 is only a label, since the id
    // token does not expire here.
    return Results.Json(new
    {
        localId = account.LocalId,
        email = account.Email,
        displayName = account.DisplayName,
        idToken = grant.IdToken,
        refreshToken = grant.RefreshToken,
        expiresIn = "3600"
    });
});

app.MapPost("/identitytoolkit.googleapis.com/v1/accounts:sendOobCode", async (HttpRequest request) =>
{
    JsonElement body = Json.Parse(await Json.ReadBody(request));
    // The requestType is ignored here, and no email is sent, only a log line. Firebase
    // Authentication requires a requestType and sends the message it asks for, such as a password
    // reset.
    Account account = accounts.Find(Json.Text(body, "email"));
    if (account == null)
    {
        return GoogleError("EMAIL_NOT_FOUND");
    }
    Console.WriteLine("reset email sent to " + account.Email);
    return Results.Json(new { email = account.Email });
});

app.MapPost("/securetoken.googleapis.com/v1/token", async (HttpRequest request) =>
{
    string refreshToken = "";
    // Only a form-encoded body is read here. A missing token or a grant_type other than
    // refresh_token leaves the token empty and fails as INVALID_REFRESH_TOKEN. Firebase's token
    // endpoint answers those cases with MISSING_REFRESH_TOKEN and INVALID_GRANT_TYPE.
    if (request.HasFormContentType)
    {
        IFormCollection form = await request.ReadFormAsync();
        if (form["grant_type"] == "refresh_token")
        {
            refreshToken = form["refresh_token"];
        }
    }
    Grant grant = accounts.Refresh(refreshToken);
    if (grant == null)
    {
        return GoogleError("INVALID_REFRESH_TOKEN");
    }
    return Results.Json(new
    {
        id_token = grant.IdToken,
        refresh_token = grant.RefreshToken,
        user_id = grant.Account.LocalId,
        expires_in = "3600",
        token_type = "Bearer"
    });
});

// Token revoking, so that a try or a test can play a refused token.
app.MapPost("/admin/expire-id-tokens", () =>
{
    accounts.ExpireIdTokens();
    return "ok";
});

app.MapPost("/admin/expire-all-tokens", () =>
{
    accounts.ExpireAllTokens();
    return "ok";
});

// The game's backend.
app.MapPost("/api/account/game-version", () => Results.Json(new { Error = new string[0] }));

app.MapPost("/api/token/login", (HttpRequest request) =>
{
    Grant grant = Bearer(request);
    if (grant == null)
    {
        return ApiError(401, "invalid token");
    }
    return Results.Json(new
    {
        Error = new string[0],
        Data = new
        {
            localId = grant.Account.LocalId,
            email = grant.Account.Email,
            displayName = grant.Account.DisplayName,
            idToken = grant.IdToken,
            refreshToken = grant.RefreshToken
        }
    });
});

// The subscription post (baseApiUrl itself, a UserInfo body) creates the account.
app.MapPost("/api", async (HttpRequest request) =>
{
    JsonElement body = Json.Parse(await Json.ReadBody(request));
    string email = Json.Text(body, "email");
    string password = Json.Text(body, "password");
    if (email == "" || password == "")
    {
        return ApiError(400, "email and password are required");
    }
    Account account = accounts.Add(email, password, Json.Text(body, "display_name"), false);
    if (account == null)
    {
        return ApiError(400, "email already exists");
    }
    Console.WriteLine("account created for " + email + " (localId " + account.LocalId + ")");
    return Results.Json(new
    {
        Error = new string[0],
        Data = new { localId = account.LocalId, email = account.Email, displayName = account.DisplayName }
    });
});

app.MapPost("/api/subscription/create/failure", async (HttpRequest request) =>
{
    Console.WriteLine("account creation failure reported: " + await Json.ReadBody(request));
    return Results.Json(new { Error = new string[0] });
});

// The account posts of PostRequestWithHeader (cancel subscription, delete account, ...).
app.MapPost("/api/{**path}", async (HttpRequest request, string path) =>
{
    Grant grant = Bearer(request);
    if (grant == null)
    {
        return ApiError(401, "invalid token");
    }
    JsonElement body = Json.Parse(await Json.ReadBody(request));
    if (Json.Text(body, "player_id") != grant.Account.LocalId)
    {
        return ApiError(400, "unknown player");
    }
    if (path.Contains("delete"))
    {
        accounts.Delete(grant.Account);
        Console.WriteLine("account " + grant.Account.Email + " deleted");
    }
    else
    {
        Console.WriteLine("/api/" + path + " for " + grant.Account.Email);
    }
    return Results.Json(new { Error = new string[0] });
});

// The game server.
app.Map("/ws", gameServer.Serve);
app.MapPost("/push", gameServer.Push);

app.Run();
return 0;

IResult GoogleError(string message)
{
    return Results.Json(new
    {
        error = new
        {
            code = 400,
            message = message,
            errors = new[] { new { message = message, domain = "global", reason = "invalid" } }
        }
    }, statusCode: 400);
}

IResult ApiError(int status, string message)
{
    return Results.Json(new { Error = new[] { message } }, statusCode: status);
}

Grant Bearer(HttpRequest request)
{
    string header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") ? accounts.FromIdToken(header.Substring(7).Trim()) : null;
}

public static class Json
{
    public static async Task<string> ReadBody(HttpRequest request)
    {
        using (StreamReader reader = new StreamReader(request.Body))
        {
            return await reader.ReadToEndAsync();
        }
    }

    /// <summary>
    /// An Undefined element when the text is not JSON.
    /// </summary>
    public static JsonElement Parse(string text)
    {
        try
        {
            using (JsonDocument document = JsonDocument.Parse(text))
            {
                return document.RootElement.Clone();
            }
        }
        catch (JsonException)
        {
            return default;
        }
    }

    /// <summary>
    /// The named string property, or "" when there is none.
    /// </summary>
    public static string Text(JsonElement element, string name)
    {
        JsonElement value;
        if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String)
        {
            return value.GetString();
        }
        return "";
    }
}
