// A plain stand-in for the game's own server (the REST endpoints that pellaNo.Web.gtRequest calls under the network
// manager's HostPath): an HTTP server on this machine's loopback address, at a free port, in this process. It is not the
// game's server rebuilt: each family of endpoints (one file each: Core.cs, Saves.cs, ...) registers its routes, keeps
// what the game posts in memory and answers from it; an id it doesn't keep gets an error answer. Its remote constants
// come from settings.json beside this file. Under the paths the host gives it, it also answers for the two outside
// services that the code names by a fixed address (the engine stand-in's host table sends them here): the sister game's
// crossover service (Crossover.cs) and receipt validation (Receipts.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace GameServer
{
    /// <summary>One request as a route sees it.</summary>
    public sealed class Call
    {
        public string Method;
        /// <summary>The path's parts after the route's prefix (url-decoded).</summary>
        public string[] Parts;
        /// <summary>The path after the route's prefix as sent (not decoded).</summary>
        public string Rest;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];

        public string Text { get { return Encoding.UTF8.GetString(Body); } }

        /// <summary>The player id that every request of the game carries in its headers.</summary>
        public string PlayerId { get { string id; return Headers.TryGetValue("x-blammoapp-playerid", out id) ? id : string.Empty; } }

        /// <summary>The path part at that index, or "".</summary>
        public string Part(int index) { return index < Parts.Length ? Parts[index] : string.Empty; }

        /// <summary>The body as a JSON object, or null.</summary>
        public Dictionary<string, object> Json() { return MiniJSON.Json.Deserialize(Text) as Dictionary<string, object>; }

        /// <summary>The body's form fields (key=value&amp;...).</summary>
        public Dictionary<string, string> Form() { return Server.ParseForm(Text); }
    }

    /// <summary>An answer: its status, body and content type.</summary>
    public sealed class Answer
    {
        public int Status = 200;
        public byte[] Body = new byte[0];
        public string ContentType = "application/json";
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Answer Json(object value) { return Text(MiniJSON.Json.Serialize(value), "application/json"); }

        public static Answer Text(string text, string contentType = "text/plain")
        {
            return new Answer { Body = Encoding.UTF8.GetBytes(text ?? string.Empty), ContentType = contentType };
        }

        public static Answer Bytes(byte[] bytes, string contentType) { return new Answer { Body = bytes, ContentType = contentType }; }

        /// <summary>An error in the form gtRequest reads: {"error": {"error_code", "http_code_msg", "reason"}}.</summary>
        public static Answer Error(int status, string reason)
        {
            string message = status == 404 ? "Not Found" : status == 400 ? "Bad Request" : "Error";
            Answer answer = Json(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "error_code", status }, { "http_code_msg", message }, { "reason", reason } } } });
            answer.Status = status;
            return answer;
        }
    }

    public sealed partial class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly List<KeyValuePair<string, Func<Call, Answer>>> routes = new List<KeyValuePair<string, Func<Call, Answer>>>();
        /// <summary>The player ids that have sent a request: the players this server knows.</summary>
        readonly HashSet<string> players = new HashSet<string>();

        /// <summary>"http://127.0.0.1:port": what the network manager's server setting gets.</summary>
        public string Address { get; private set; }
        /// <summary>The paths under which the sister game's crossover service and receipt validation are answered.</summary>
        string sisterGamePath, receiptsPath;

        /// <summary>Starts a server on a free loopback port, with fresh state; it also answers the sister game's service and receipt validation under those paths.</summary>
        public static Server Start(string sisterGamePath, string receiptsPath)
        {
            var server = new Server { sisterGamePath = sisterGamePath, receiptsPath = receiptsPath };
            for (int attempt = 0; ; attempt++)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                server.Address = "http://127.0.0.1:" + port;
                server.listener.Prefixes.Clear();
                server.listener.Prefixes.Add(server.Address + "/");
                try { server.listener.Start(); break; }
                catch (HttpListenerException) when (attempt < 5) { }   // the port was taken meanwhile: another
            }
            server.Reset();
            new System.Threading.Thread(server.Serve) { IsBackground = true, Name = "GameServer" }.Start();
            return server;
        }

        /// <summary>Forgets all that was kept: each family registers its routes again, with new state.</summary>
        public void Reset()
        {
            lock (gate)
            {
                routes.Clear();
                players.Clear();
                RegisterCore();
                RegisterSaves();
                RegisterMessages();
                RegisterSocial();
                RegisterImages();
                RegisterGigs();
                RegisterGroups();
                RegisterCrossover();
                RegisterReceipts();
                // The longest prefix is tried first.
                routes.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
            }
        }

        // The families of endpoints, one file each.
        partial void RegisterCore();
        partial void RegisterSaves();
        partial void RegisterMessages();
        partial void RegisterSocial();
        partial void RegisterImages();
        partial void RegisterGigs();
        partial void RegisterGroups();

        /// <summary>Answers the requests whose path starts with that prefix ("/msg/" or "/green_lanternv2").</summary>
        void Route(string prefix, Func<Call, Answer> handler)
        {
            routes.Add(new KeyValuePair<string, Func<Call, Answer>>(prefix, handler));
        }

        /// <summary>Answers the requests one at a time, on its own thread.</summary>
        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                Handle(context);
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            var call = new Call { Method = request.HttpMethod };
            foreach (string name in request.Headers.AllKeys) call.Headers[name] = request.Headers[name];
            foreach (string name in request.QueryString.AllKeys.Where(k => k != null)) call.Query[name] = request.QueryString[name];
            using (var body = new MemoryStream())
            {
                request.InputStream.CopyTo(body);
                call.Body = body.ToArray();
            }
            string path = request.Url.AbsolutePath;
            Answer answer;
            lock (gate)
            {
                if (call.PlayerId.Length > 0) players.Add(call.PlayerId);
                KeyValuePair<string, Func<Call, Answer>> route = routes.FirstOrDefault(r => path.StartsWith(r.Key, StringComparison.Ordinal));
                if (route.Value == null)
                    answer = Answer.Error(404, "No such endpoint: " + path);
                else
                {
                    call.Rest = request.Url.AbsolutePath.Substring(route.Key.Length);
                    call.Parts = path.Substring(route.Key.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(WebUtility.UrlDecode).ToArray();
                    try { answer = route.Value(call); }
                    catch (Exception e) when (e is InvalidCastException || e is FormatException || e is KeyNotFoundException || e is NullReferenceException || e is ArgumentException)
                    {
                        answer = Answer.Error(400, e.Message);   // a request in a form the route can't read
                    }
                }
            }
            UnityEngine.Debug.Log("GameServer: " + request.HttpMethod + " " + path + " answered " + answer.Status);
            try
            {
                context.Response.KeepAlive = false;   // as the game asks (Connection: close)
                context.Response.StatusCode = answer.Status;
                context.Response.ContentType = answer.ContentType;
                foreach (KeyValuePair<string, string> header in answer.Headers) context.Response.Headers[header.Key] = header.Value;
                context.Response.ContentLength64 = answer.Body.Length;
                context.Response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException) { }
        }

        /// <summary>The fields of a form body or query (key=value&amp;...), url-decoded.</summary>
        public static Dictionary<string, string> ParseForm(string text)
        {
            var fields = new Dictionary<string, string>();
            foreach (string pair in (text ?? string.Empty).Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                fields[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return fields;
        }

        /// <summary>Seconds since 1970 on this machine's clock.</summary>
        public static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        /// <summary>The settings file's object of that name (settings.json, embedded beside this file).</summary>
        static Dictionary<string, object> Settings(string name)
        {
            using (Stream stream = typeof(Server).Assembly.GetManifestResourceStream("GameServer.settings.json"))
            using (var reader = new StreamReader(stream))
            {
                var settings = MiniJSON.Json.Deserialize(reader.ReadToEnd()) as Dictionary<string, object>;
                object value;
                return settings != null && settings.TryGetValue(name, out value) ? value as Dictionary<string, object> : null;
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
