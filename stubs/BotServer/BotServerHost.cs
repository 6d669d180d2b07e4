// Stand-in for the Telegram bot server (SAVE_DB, GET_SQL, DELETE_USER) on 127.0.0.1, users kept in SQLite. Sends nothing to Telegram.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace BotServer
{
    public sealed class BotServerHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly SqliteConnection _db;
        private readonly List<string> _savedRequests = new List<string>();

        private BotServerHost(int port, string dbPath)
        {
            _db = new SqliteConnection("Data Source=" + (dbPath ?? ":memory:"));
            _db.Open();
            Execute("create table if not exists users (tlg_id text not null, braratro_server text not null, braratro_user text, name text, data text, " +
                    "primary key (tlg_id, braratro_server))");
            Port = port;
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "BotServer" }.Start();
        }

        public int Port { get; }

        public string BaseUrl => $"http://127.0.0.1:{Port}/BRARATRO/";

        /// <summary>Every SAVE_DB body received, in order.</summary>
        public IReadOnlyList<string> SavedRequests
        {
            get
            {
                lock (_db)
                {
                    return _savedRequests.ToArray();
                }
            }
        }

        /// <summary>Starts the server; port 0 picks a free port, no dbPath keeps the users in memory.</summary>
        public static BotServerHost Start(int port = 0, string dbPath = null)
        {
            if (port != 0)
            {
                return new BotServerHost(port, dbPath);
            }

            for (var attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                try
                {
                    return new BotServerHost(port, dbPath);
                }
                catch (HttpListenerException) when (attempt < 5)
                {
                }
            }
        }

        /// <summary>Rows of the users table, keyed TLG_ID, BRARATRO_SERVER, BRARATRO_USER, Name, DATA (the saved SAVE_DB body).</summary>
        public IReadOnlyList<Dictionary<string, object>> GetUsers()
        {
            return Query("select tlg_id, braratro_server, braratro_user, name, data from users order by braratro_server, tlg_id");
        }

        public void Dispose()
        {
            lock (_db)
            {
                _listener.Close();
                _db.Dispose();
            }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status;
                string answer;
                try
                {
                    lock (_db)
                    {
                        (status, answer) = Handle(context.Request);
                    }
                }
                catch (Exception ex)
                {
                    (status, answer) = (400, JsonSerializer.Serialize(new { Error = ex.Message }));
                }

                try
                {
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private (int, string) Handle(HttpListenerRequest request)
        {
            var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            var path = request.Url.AbsolutePath.TrimEnd('/');
            if (request.HttpMethod != "POST" || !path.StartsWith("/BRARATRO/"))
            {
                return (404, "{\"Error\":\"Not found\"}");
            }

            switch (path.Substring("/BRARATRO/".Length))
            {
                case "SAVE_DB":
                    var root = JsonDocument.Parse(body).RootElement;
                    string Text(string name) => root.EnumerateObject().Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)
                        && p.Value.ValueKind == JsonValueKind.String).Select(p => p.Value.GetString()).FirstOrDefault() ?? "";
                    _savedRequests.Add(body);
                    Execute("insert or replace into users (tlg_id, braratro_server, braratro_user, name, data) values ($p0, $p1, $p2, $p3, $p4)",
                        Text("TelegramId"), Text("Host"), Text("Login"), Text("ServerName"), body);
                    return (200, "{\"Result\":\"OK\"}");
                case "GET_SQL":
                    Execute("pragma query_only = 1");
                    try
                    {
                        return (200, JsonSerializer.Serialize(new { Data = Query(Form(body, "SQLTEXT")) }));
                    }
                    finally
                    {
                        Execute("pragma query_only = 0");
                    }
                case "DELETE_USER":
                    var deleted = Execute("delete from users where tlg_id = $p0 and braratro_server = $p1 and " +
                                          "exists (select 1 from users where tlg_id = $p2 and braratro_server = $p1)",
                        Form(body, "ID"), Form(body, "URL"), Form(body, "TLG_ID"));
                    return deleted > 0 ? (200, "{\"Result\":\"OK\"}") : (404, "{\"Error\":\"No such user\"}");
                default:
                    return (404, "{\"Error\":\"Not found\"}");
            }
        }

        private static string Form(string body, string name)
        {
            foreach (var pair in body.Split('&'))
            {
                var parts = pair.Split('=', 2);
                if (WebUtility.UrlDecode(parts[0]) == name)
                {
                    return parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
                }
            }

            return "";
        }

        private SqliteCommand Command(string sql, object[] args)
        {
            var command = _db.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < args.Length; i++)
            {
                command.Parameters.AddWithValue("$p" + i, args[i] ?? DBNull.Value);
            }

            return command;
        }

        private int Execute(string sql, params object[] args)
        {
            using var command = Command(sql, args);
            return command.ExecuteNonQuery();
        }

        // Column names as the app reads them: Name, BRARATRO_SERVER, TLG_ID, BRARATRO_USER.
        private List<Dictionary<string, object>> Query(string sql)
        {
            lock (_db)
            {
                using var command = Command(sql, Array.Empty<object>());
                using var reader = command.ExecuteReader();
                var rows = new List<Dictionary<string, object>>();
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        var name = reader.GetName(i);
                        row[name == "name" ? "Name" : name.ToUpperInvariant()] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }

                    rows.Add(row);
                }

                return rows;
            }
        }
    }
}
