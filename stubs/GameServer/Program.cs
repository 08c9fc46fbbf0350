// Stand-in for the game's server, the service that the game's client class M3Server talks to: a plain
// loopback HTTP console program. It keeps no game rules and no data. Each request (POST
// http://127.0.0.1:<port>/<call>, form fields) is answered with the current server time and a result:
//   { "serverTime": <unix seconds>, "result": { <the fields the request sent> } }
// that is, it echoes what the request sent (without the "secret" and "session" fields), so a client that
// reads a value back gets its own value, and a client that looks for anything else finds nothing. The one
// exception is the receipt check of a real-money purchase ("verifyReceipt"): it is always answered
//   { "serverTime": <unix seconds>, "result": { "verified": false } }
// so this stand-in can never confirm a receipt, and the game never credits gold through it.
//
// Start:  dotnet run --project stubs/GameServer [port]      (default port 8642)
// Then set the `data` key "serverUrl" of the game's config to http://127.0.0.1:<port>/ to point the game at it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    public static class Program
    {
        public const int DEFAULT_PORT = 8642;
        const int MAX_BODY = 1 << 20;

        /// <summary>The one call that is not answered with the echo: the receipt check.</summary>
        public const string RECEIPT_CALL = "verifyReceipt";

        /// <summary>Fields that are never echoed: the player's password and the session token.</summary>
        static readonly HashSet<string> s_hidden = new HashSet<string>(StringComparer.Ordinal) { "secret", "session" };

        public static int Main(string[] args)
        {
            int port;
            if (!ParsePort(args, out port))
            {
                Console.Error.WriteLine("usage: GameServer [port]   (or --port <port>; default " + DEFAULT_PORT + ")");
                return 2;
            }

            string prefix = "http://127.0.0.1:" + port + "/";
            HttpListener listener;
            try
            {
                listener = Start(port);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: cannot listen on " + prefix + ": " + e.Message);
                return 1;
            }

            Console.WriteLine("Game server stand-in (no game rules, loopback only) listening on " + prefix);
            Console.WriteLine("Point the game at it with the config data key \"serverUrl\": \"" + prefix + "\". Ctrl+C stops it.");

            var stop = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, signal => { signal.Cancel = true; stop.Set(); }))
                stop.Wait();
            listener.Close();
            Console.WriteLine("GameServer stopped.");
            return 0;
        }

        static bool ParsePort(string[] args, out int port)
        {
            port = DEFAULT_PORT;
            string text = null;
            if (args.Length == 1) text = args[0];
            else if (args.Length == 2 && args[0] == "--port") text = args[1];
            else if (args.Length != 0) return false;
            if (text == null) return true;
            return int.TryParse(text, out port) && port > 0 && port < 65536;
        }

        /// <summary>Listens on the loopback port and answers in the background until the listener is closed (also in-process, e.g. from a test).</summary>
        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(() => Serve(listener));
            return listener;
        }

        static async Task Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        static void Handle(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                string call = CallName(request.Url);
                var fields = new SortedDictionary<string, string>(StringComparer.Ordinal);
                ParseFields(request.Url.Query.TrimStart('?'), fields);
                if (request.HasEntityBody)
                    ParseFields(ReadBody(request), fields);

                byte[] reply = Encoding.UTF8.GetBytes(Answer(call, fields));
                Console.WriteLine(DateTime.UtcNow.ToString("HH:mm:ss") + " " + request.HttpMethod + " /" + call +
                                  " [" + string.Join(",", fields.Keys) + "]");

                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.OutputStream.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: request failed: " + e.Message);
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>The last segment of the path: "/login" and "/api/login" both name "login".</summary>
        static string CallName(Uri url)
        {
            string path = url.AbsolutePath.Trim('/');
            int slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }

        static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var buffer = new char[MAX_BODY];
                int total = 0, read;
                while (total < MAX_BODY && (read = reader.Read(buffer, total, MAX_BODY - total)) > 0)
                    total += read;
                return new string(buffer, 0, total);
            }
        }

        /// <summary>Reads "a=1&amp;b=x%20y" (form or query encoding) into the table; later values win.</summary>
        static void ParseFields(string text, IDictionary<string, string> fields)
        {
            if (string.IsNullOrEmpty(text)) return;
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? string.Empty : Unescape(pair.Substring(eq + 1));
                if (name.Length > 0) fields[name] = value;
            }
        }

        static string Unescape(string s)
        {
            try
            {
                return Uri.UnescapeDataString(s.Replace('+', ' '));
            }
            catch (Exception)
            {
                return s;
            }
        }

        /// <summary>The reply for one call: the server time and a result that holds no game rule.</summary>
        public static string Answer(string call, IDictionary<string, string> fields)
        {
            using (var stream = new MemoryStream())
            {
                using (var json = new Utf8JsonWriter(stream))
                {
                    json.WriteStartObject();
                    json.WriteNumber("serverTime", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                    json.WriteStartObject("result");
                    if (call == RECEIPT_CALL)
                    {
                        // Never a valid receipt: without a real store check nothing may be credited.
                        json.WriteBoolean("verified", false);
                    }
                    else
                    {
                        foreach (var field in fields)
                            if (!s_hidden.Contains(field.Key))
                                json.WriteString(field.Key, field.Value);
                    }
                    json.WriteEndObject();
                    json.WriteEndObject();
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
