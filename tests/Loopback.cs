using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>Loopback HTTP for the tests of the game's server client: a free port, and a server with canned answers.</summary>
public static class Loopback
{
    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// A server on a free loopback port (its address, ending in '/', in url) that answers each request until
    /// it is closed: answer gets the call name (the last path segment) and the request body, and gives the
    /// status and the body of the reply.
    /// </summary>
    public static HttpListener Serve(Func<string, string, KeyValuePair<int, string>> answer, out string url)
    {
        url = "http://127.0.0.1:" + FreePort() + "/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string path = context.Request.Url.AbsolutePath.Trim('/');
                string call = path.Substring(path.LastIndexOf('/') + 1), request;
                using (var reader = new StreamReader(context.Request.InputStream)) request = reader.ReadToEnd();
                KeyValuePair<int, string> reply = answer(call, request);
                byte[] body = Encoding.UTF8.GetBytes(reply.Value);
                context.Response.StatusCode = reply.Key;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
        return listener;
    }
}
