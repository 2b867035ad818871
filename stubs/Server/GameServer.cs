// Stand-in for the game's WebSocket server (hostUrl ws://127.0.0.1:5080/ws): answers "connected",
// passes every other message from one client to the other connected clients, and sends the server
// messages posted to POST /push (?to=USERID), which is how a try or a test plays the server's side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

public class GameServer
{
    private readonly Accounts accounts;
    private readonly CancellationToken stopping;
    private readonly List<Client> clients = new List<Client>();

    public GameServer(Accounts accounts, CancellationToken stopping)
    {
        this.accounts = accounts;
        this.stopping = stopping;
    }

    public async Task Serve(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = 400;
            return;
        }
        Client client = new Client(await context.WebSockets.AcceptWebSocketAsync());
        lock (clients)
        {
            clients.Add(client);
        }
        try
        {
            string text;
            while ((text = await client.Receive(stopping)) != null)
            {
                await Handle(client, text);
            }
            await client.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }
        catch (OperationCanceledException)
        {
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            lock (clients)
            {
                clients.Remove(client);
            }
            Console.WriteLine("ws: " + (client.UserId ?? "a client") + " left");
        }
    }

    private async Task Handle(Client from, string text)
    {
        JsonElement root = Json.Parse(text);
        if (root.ValueKind != JsonValueKind.Object)
        {
            Console.WriteLine("ws: not a JSON object: " + text);
            return;
        }
        string session = Json.Text(root, "sessionID");
        string message = Json.Text(root, "message");
        JsonElement data;
        root.TryGetProperty("data", out data);
        if (message == "connected")
        {
            from.UserId = UserIdOf(data);
            Account account = accounts.FindById(from.UserId);
            Console.WriteLine("ws: " + from.UserId + " connected" + (account == null ? " (no such account)" : ""));
            await from.Send(Envelope(session, "connected", new
            {
                isStudent = account != null && account.IsStudent,
                lockMultiplayer = false,
                hasValidVersion = true
            }));
            return;
        }
        List<Client> others;
        lock (clients)
        {
            others = clients.Where(c => c != from).ToList();
        }
        string envelope = Envelope(session, message, data.ValueKind == JsonValueKind.Undefined ? null : data);
        int reached = 0;
        foreach (Client other in others)
        {
            if (await other.Send(envelope))
            {
                reached++;
            }
        }
        Console.WriteLine("ws: " + (from.UserId ?? "a client") + " sent " + message + ", passed to " + reached);
    }

    /// <summary>
    /// The property named userID/userId/uid, else the first string naming a known account, else the
    /// first string without spaces.
    /// </summary>
    private string UserIdOf(JsonElement data)
    {
        List<string> strings = new List<string>();
        if (data.ValueKind == JsonValueKind.String)
        {
            strings.Add(data.GetString());
        }
        else if (data.ValueKind == JsonValueKind.Object)
        {
            foreach (JsonProperty property in data.EnumerateObject())
            {
                if (property.Value.ValueKind != JsonValueKind.String)
                {
                    continue;
                }
                if (property.Name.Equals("userID", StringComparison.OrdinalIgnoreCase) || property.Name == "uid")
                {
                    return property.Value.GetString();
                }
                strings.Add(property.Value.GetString());
            }
        }
        else if (data.ValueKind == JsonValueKind.Array)
        {
            strings.AddRange(data.EnumerateArray().Where(e => e.ValueKind == JsonValueKind.String).Select(e => e.GetString()));
        }
        return strings.FirstOrDefault(s => accounts.FindById(s) != null)
            ?? strings.FirstOrDefault(s => s != "" && !s.Contains(' '))
            ?? strings.FirstOrDefault();
    }

    private static string Envelope(string session, string messageType, object data)
    {
        return JsonSerializer.Serialize(new { gameSession = session, messageType = messageType, data = data });
    }

    /// <summary>
    /// Sends the body as-is to the client that said "connected" with ?to=USERID, or to every
    /// client; answers the number of clients reached.
    /// </summary>
    public async Task<IResult> Push(HttpRequest request)
    {
        string to = request.Query["to"];
        string body = await Json.ReadBody(request);
        if (Json.Parse(body).ValueKind != JsonValueKind.Object)
        {
            return Results.Text("the body is not a JSON object", statusCode: 400);
        }
        List<Client> targets;
        lock (clients)
        {
            targets = clients.Where(c => to == null || c.UserId == to).ToList();
        }
        if (to != null && targets.Count == 0)
        {
            return Results.Text("no client " + to, statusCode: 404);
        }
        int reached = 0;
        foreach (Client target in targets)
        {
            if (await target.Send(body))
            {
                reached++;
            }
        }
        Console.WriteLine("push to " + (to ?? "all") + ": " + body.Substring(0, Math.Min(body.Length, 80)) + " (" + reached + " reached)");
        return Results.Text(reached.ToString());
    }

    private class Client
    {
        public readonly WebSocket Socket;
        public string UserId;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1);

        public Client(WebSocket socket)
        {
            Socket = socket;
        }

        /// <summary>
        /// One whole text message, joined from its frames; null when the client closes.
        /// </summary>
        public async Task<string> Receive(CancellationToken token)
        {
            byte[] buffer = new byte[4096];
            using (MemoryStream message = new MemoryStream())
            {
                while (true)
                {
                    WebSocketReceiveResult result = await Socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return null;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        return Encoding.UTF8.GetString(message.ToArray());
                    }
                }
            }
        }

        public async Task<bool> Send(string text)
        {
            await sendLock.WaitAsync();
            try
            {
                if (Socket.State != WebSocketState.Open)
                {
                    return false;
                }
                await Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
                return true;
            }
            catch (WebSocketException)
            {
                return false;
            }
            finally
            {
                sendLock.Release();
            }
        }
    }
}
