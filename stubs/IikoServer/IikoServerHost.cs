// Stands in for the iiko back-office server: HttpListener on 127.0.0.1, logins, tokens and the REST routes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace IikoServer
{
    public sealed class IikoServerHost : IDisposable
    {
        public const string InvalidToken = "Token is expired or invalid";
        private const string Text = "text/plain";

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private readonly HttpListener _listener;
        private readonly OlapData _data;
        private readonly Dictionary<string, string> _users;
        private readonly ConcurrentDictionary<string, DateTime> _tokens = new ConcurrentDictionary<string, DateTime>();
        private readonly ConcurrentQueue<string> _received = new ConcurrentQueue<string>();

        private IikoServerHost(HttpListener listener, int port, string dataDirectory)
        {
            _listener = listener;
            Port = port;
            _data = new OlapData(File.ReadAllText(Path.Combine(dataDirectory, "sales.json")), DateTime.Today);
            using var users = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDirectory, "users.json")));
            _users = users.RootElement.EnumerateArray().ToDictionary(x => x.GetProperty("login").GetString(), x => x.GetProperty("passwordSha1").GetString(), StringComparer.OrdinalIgnoreCase);
            _ = Task.Run(LoopAsync);
        }

        public int Port { get; }

        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        // Tokens older than this answer 401 "Token is expired or invalid".
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);

        // "METHOD /path?query", followed by "\n" and the body when there is one.
        public IReadOnlyCollection<string> Received => _received;

        public static IikoServerHost Start(int port = 0, string dataDirectory = null)
        {
            dataDirectory ??= Path.GetDirectoryName(typeof(IikoServerHost).Assembly.Location) ?? AppContext.BaseDirectory;
            for (var attempt = 0; ; attempt++)
            {
                var p = port != 0 ? port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{p}/");
                try
                {
                    listener.Start();
                    return new IikoServerHost(listener, p, dataDirectory);
                }
                catch (HttpListenerException) when (port == 0 && attempt < 10)
                {
                    listener.Close();
                }
            }
        }

        public void ExpireAllTokens()
        {
            _tokens.Clear();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private async Task LoopAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => HandleAsync(ctx));
            }
        }

        private async Task HandleAsync(HttpListenerContext ctx)
        {
            (int Code, string Type, string Body) answer;
            try
            {
                var body = ctx.Request.HasEntityBody ? await new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEndAsync() : null;
                _received.Enqueue($"{ctx.Request.HttpMethod} {ctx.Request.Url.PathAndQuery}" + (body == null ? "" : "\n" + body));
                answer = Route(ctx.Request, body);
            }
            catch (ApiException e)
            {
                answer = (e.Status, Text, e.Message);
            }
            catch (JsonException e)
            {
                answer = (400, Text, "Bad request body: " + e.Message);
            }
            catch (Exception e)
            {
                answer = (500, Text, "Internal server error: " + e.Message);
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(answer.Body ?? "");
                ctx.Response.StatusCode = answer.Code;
                ctx.Response.ContentType = answer.Type + "; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
            catch (Exception)
            {
                ctx.Response.Abort();
            }
        }

        private (int, string, string) Route(HttpListenerRequest req, string body)
        {
            var path = req.Url.AbsolutePath.Trim('/').ToLowerInvariant();
            var q = req.QueryString;
            switch (path)
            {
                case "resto/get_server_info.jsp":
                    // The server info is fixed, with the same name, edition and version on every
                    // call, unlike a real iiko server, which reports its own.
                    return (200, "application/xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><r><serverName>soldaRo stand-in</serverName>"
                        + "<edition>default</edition><version>7.9.0</version><computerName>127.0.0.1</computerName>"
                        + "<serverState>STARTED_SUCCESSFULLY</serverState><isPresent>true</isPresent></r>");
                case "resto/api/auth":
                    if (q["login"] is string login && _users.TryGetValue(login, out var hash) && string.Equals(hash, q["pass"], StringComparison.OrdinalIgnoreCase))
                    {
                        var token = Guid.NewGuid().ToString();
                        _tokens[token] = DateTime.UtcNow;
                        return (200, Text, token);
                    }
                    return (401, Text, "Wrong login or password");
                case "resto/api/logout":
                case "resto/api/licence/info":
                case "resto/api/v2/entities/products/list":
                case "resto/api/v2/reports/olap/columns":
                case "resto/api/v2/reports/olap":
                    break;
                default:
                    return (404, Text, $"Not found: /{path}");
            }
            var key = q["key"];
            if (key == null || !_tokens.TryGetValue(key, out var issued) || DateTime.UtcNow - issued >= TokenLifetime)
            {
                if (key != null)
                {
                    _tokens.TryRemove(key, out _);
                }
                return (401, Text, InvalidToken);
            }
            switch (path)
            {
                case "resto/api/logout":
                    _tokens.TryRemove(key, out _);
                    return (200, Text, "");
                case "resto/api/licence/info":
                    // Always 403 here, whatever the caller holds, whereas a real iiko server
                    // answers this route with its licence data.
                    return (403, Text, "License not found");
                case "resto/api/v2/entities/products/list":
                    return Json(_data.Products.Where(x => q["includeDeleted"] != "false" || !(bool)x["deleted"]));
                case "resto/api/v2/reports/olap/columns":
                    return Json(_data.Columns(q["reportType"]));
            }
            if (req.HttpMethod != "POST" || string.IsNullOrWhiteSpace(body))
            {
                return (400, Text, "The OLAP report needs a POST with a JSON body");
            }
            using var doc = JsonDocument.Parse(body);
            return Json(_data.Report(doc.RootElement));
        }

        private static (int, string, string) Json(object value)
        {
            return (200, "application/json", JsonSerializer.Serialize(value, JsonOptions));
        }
    }
}
