// Stand-in for the game server (a host outside the project, not the server's code): keeps player groups in memory
// and answers the game's calls, JSON over POST, listening on 127.0.0.1 only. Calls (the last part of the path):
// ping, addPlayerGroup {name}, renamePlayerGroup {id, name}; each is answered {status, id, name}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServerStandIn
{
    public class PlayerGroupServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<long, string> groups = new Dictionary<long, string>();
        private long lastID;

        public int Port { get; }

        /// <summary>
        /// Starts listening on the port, or on a free one for 0.
        /// </summary>
        public PlayerGroupServer(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine("game server: " + e.Message);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string call = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1];
            JsonElement request = JsonDocument.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()).RootElement;
            JsonElement value;
            string name = request.TryGetProperty("name", out value) ? value.GetString() : null;
            long id = request.TryGetProperty("id", out value) ? value.GetInt64() : 0;
            string status;
            lock (groups)
            {
                if (call == "ping") status = "OK";
                else if (call == "addPlayerGroup") status = Add(name, out id);
                else if (call == "renamePlayerGroup") status = Rename(id, name);
                else
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }
            }
            if (call != "ping") Console.WriteLine("game server: " + call + " " + id + " '" + name + "' -> " + status);
            byte[] answer = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new Dictionary<string, object> { { "status", status }, { "id", id }, { "name", name } }));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Keeps a new group under a new id; refuses an empty name, a reserved ending and a name it has in any case.
        /// </summary>
        public string Add(string name, out long id)
        {
            id = 0;
            lock (groups)
            {
                if (!Acceptable(name, 0)) return "InvalidGroupName";
                id = ++lastID;
                groups[id] = name;
            }
            return "OK";
        }

        private string Rename(long id, string name)
        {
            if (!groups.ContainsKey(id)) return "NotFound";
            if (!Acceptable(name, id)) return "InvalidGroupName";
            groups[id] = name;
            return "OK";
        }

        private bool Acceptable(string name, long id)
        {
            if (string.IsNullOrWhiteSpace(name) || name.EndsWith("_default") || name.EndsWith("_archived")) return false;
            foreach (KeyValuePair<long, string> group in groups)
            {
                if (group.Key != id && string.Equals(group.Value, name, StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }
    }
}
