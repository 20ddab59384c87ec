// Stand-in for the online ordering service Telroria and its sign-in, on localhost only: a discovery
// document, a token endpoint for the password and refresh grants, the four upload paths, and the
// order socket at "/". Prints each request with its path and body; each line typed on standard
// input goes to every open socket as one text message, except the line "expire", which lets every
// token expire.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

namespace Telroria;

public class TelroriaService
{
    /// <summary>
    /// For each upload path: the list in the body, and the message types for a new and a known id.
    /// </summary>
    private static readonly Dictionary<string, (string List, string Created, string Updated)> Uploads = new()
    {
        ["menugroup"] = ("Groups", "CreateGroup", "UpdateGroup"),
        ["menuitem"] = ("products", "CreateProduct", "UpdateProduct"),
        ["employee"] = ("employees", "CreateEmployee", "UpdateEmployee"),
        ["tables"] = ("restaurantSections", null, null),
    };

    private readonly ConcurrentDictionary<string, bool> accessTokens = new(), refreshTokens = new();
    private readonly ConcurrentDictionary<WebSocket, bool> sockets = new();
    private WebApplication app;

    /// <summary>
    /// Every request, with its path and query, and its body.
    /// </summary>
    public ConcurrentQueue<(string Path, string Body)> Requests { get; } = new();
    /// <summary>
    /// What each upload path got, by entity id.
    /// </summary>
    public ConcurrentDictionary<string, ConcurrentDictionary<string, JsonNode>> Stored { get; } = new();
    /// <summary>
    /// The messages that the sockets sent.
    /// </summary>
    public ConcurrentQueue<string> Messages { get; } = new();
    public int Connections => sockets.Count;
    /// <summary>
    /// While set, every request is dropped unanswered, as if the service were unreachable.
    /// </summary>
    public bool Down { get; set; }

    public static async Task Main(string[] args)
    {
        TelroriaService service = await StartAsync(args.Length > 0 ? int.Parse(args[0]) : 5080);
        // Standard input is read beside the service, so that Ctrl+C stops it at any time.
        _ = Task.Run(async () =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
            {
                if (line == "expire")
                {
                    service.Expire();
                }
                else
                {
                    await service.PushAsync(line);
                }
            }
        });
        await service.app.WaitForShutdownAsync();
    }

    public static async Task<TelroriaService> StartAsync(int port)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://localhost:{port}");
        TelroriaService service = new() { app = builder.Build() };
        service.app.UseWebSockets();
        service.app.Run(service.HandleAsync);
        await service.app.StartAsync();
        Console.WriteLine($"Telroria stand-in listening on http://localhost:{port}");
        return service;
    }

    public async Task PushAsync(string message)
    {
        foreach (WebSocket socket in sockets.Keys)
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, default);
        }
    }

    /// <summary>
    /// Lets every token expire: they are refused from now on, and the open sockets drop without a
    /// close handshake.
    /// </summary>
    public void Expire()
    {
        accessTokens.Clear();
        refreshTokens.Clear();
        foreach (WebSocket socket in sockets.Keys)
        {
            socket.Abort();
        }
    }

    private async Task HandleAsync(HttpContext context)
    {
        if (Down)
        {
            context.Abort();
            return;
        }
        HttpRequest request = context.Request;
        string body = await new StreamReader(request.Body).ReadToEndAsync();
        string self = $"{request.Scheme}://{request.Host}";
        Console.WriteLine($"{request.Method} {request.Path}{request.QueryString} {body}");
        Requests.Enqueue((request.Path + request.QueryString, body));
        if (request.Path == "/.well-known/openid-configuration")
        {
            await context.Response.WriteAsJsonAsync(new { issuer = self, token_endpoint = self + "/connect/token", jwks_uri = self + "/.well-known/jwks" });
        }
        else if (request.Path == "/.well-known/jwks")
        {
            await context.Response.WriteAsJsonAsync(new { keys = Array.Empty<object>() });
        }
        else if (request.Path == "/connect/token")
        {
            await TokenAsync(context, QueryHelpers.ParseQuery(body));
        }
        else if (request.Path.StartsWithSegments("/api/Request", out var kind) && Uploads.TryGetValue(kind.Value.Trim('/'), out var upload))
        {
            await UploadAsync(context, kind.Value.Trim('/'), upload, body);
        }
        else if (request.Path == "/" && context.WebSockets.IsWebSocketRequest && accessTokens.ContainsKey(request.Query["access_token"].ToString()))
        {
            await SocketAsync(await context.WebSockets.AcceptWebSocketAsync());
        }
        else
        {
            context.Response.StatusCode = request.Path == "/" ? 401 : 404;
        }
    }

    private async Task TokenAsync(HttpContext context, Dictionary<string, Microsoft.Extensions.Primitives.StringValues> form)
    {
        string grant = form.GetValueOrDefault("grant_type");
        bool granted = grant switch
        {
            "password" => !string.IsNullOrEmpty(form.GetValueOrDefault("username")),
            "refresh_token" => refreshTokens.TryRemove(form.GetValueOrDefault("refresh_token").ToString(), out _),
            _ => false
        };
        if (!granted)
        {
            context.Response.StatusCode = 400;
            await context.Response.WriteAsJsonAsync(new { error = grant is "password" or "refresh_token" ? "invalid_grant" : "unsupported_grant_type" });
            return;
        }
        string accessToken = Guid.NewGuid().ToString("N"), refreshToken = Guid.NewGuid().ToString("N");
        accessTokens[accessToken] = true;
        refreshTokens[refreshToken] = true;
        Console.WriteLine($"{grant} grant: access_token {accessToken}, refresh_token {refreshToken}");
        await context.Response.WriteAsJsonAsync(new { access_token = accessToken, refresh_token = refreshToken, token_type = "Bearer", expires_in = 3600 });
    }

    private async Task UploadAsync(HttpContext context, string kind, (string List, string Created, string Updated) upload, string body)
    {
        string authorization = context.Request.Headers.Authorization.ToString();
        if (!authorization.StartsWith("Bearer ") || !accessTokens.ContainsKey(authorization["Bearer ".Length..]))
        {
            context.Response.StatusCode = 401;
            return;
        }
        ConcurrentDictionary<string, JsonNode> stored = Stored.GetOrAdd(kind, _ => new());
        JsonArray answers = [];
        foreach (JsonNode entity in JsonNode.Parse(body)[upload.List].AsArray())
        {
            string id = entity["id"].ToString();
            bool known = stored.ContainsKey(id);
            stored[id] = entity.DeepClone();
            JsonObject answer = new() { ["Id"] = id, ["IsSuccessfull"] = true, ["ErrorMessage"] = null };
            if (upload.Created != null)
            {
                answer["MessageType"] = known ? upload.Updated : upload.Created;
            }
            answers.Add(answer);
        }
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(answers.ToJsonString());
    }

    private async Task SocketAsync(WebSocket socket)
    {
        sockets[socket] = true;
        Console.WriteLine("socket opened");
        byte[] buffer = new byte[1 << 16];
        try
        {
            while (true)
            {
                using MemoryStream message = new();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, default);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, default);
                    break;
                }
                string text = Encoding.UTF8.GetString(message.ToArray());
                Console.WriteLine("socket message: " + text);
                Messages.Enqueue(text);
            }
        }
        catch (WebSocketException e)
        {
            Console.WriteLine("socket error: " + e.Message);
        }
        finally
        {
            sockets.TryRemove(socket, out _);
            Console.WriteLine("socket closed");
        }
    }
}
