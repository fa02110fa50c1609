// Stand-in for the collaboration "game server": a relay that passes the framed messages of
// CollaborationWebClientHandler between a host and the builders who join it, on this machine.
//   GET  /register?hostname=&pwd=&ip=&port=   the host's stream: what its builders send
//   POST /host?hostname=                      the host sends to all its builders
//   GET  /join?hostname=&pwd=&clientname=     a builder's stream: what the host sends (403 on a wrong pwd)
//   POST /client?hostname=&clientname=        a builder sends to the host
//   GET  /ping?hostname=                      the host is alive
// Usage: mono GameServer.exe [port]   (default 6020, the program's STUDIO_GAME_SERVER_PORT default)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

class Host
{
    public string Password;
    public Stream Stream;
    public readonly Dictionary<string, Stream> Clients = new Dictionary<string, Stream>();
}

static class Program
{
    static readonly Dictionary<string, Host> hosts = new Dictionary<string, Host>();

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 6020;
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("game server stand-in on port " + port);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            new Thread(() => Handle(context)).Start();
        }
    }

    static void Handle(HttpListenerContext context)
    {
        var query = context.Request.QueryString;
        string hostname = query["hostname"] ?? "";
        HttpListenerResponse response = context.Response;
        try
        {
            switch (context.Request.Url.AbsolutePath)
            {
                case "/register":
                    Host host = new Host { Password = query["pwd"] ?? "", Stream = OpenStream(response) };
                    lock (hosts) hosts[hostname] = host;
                    Wait(host.Stream);
                    return;
                case "/join":
                    Host joined;
                    lock (hosts) hosts.TryGetValue(hostname, out joined);
                    if (joined == null || joined.Password != (query["pwd"] ?? ""))
                    {
                        response.StatusCode = 403;
                        break;
                    }
                    Stream clientStream = OpenStream(response);
                    lock (joined) joined.Clients[query["clientname"] ?? ""] = clientStream;
                    Wait(clientStream);
                    return;
                case "/host":
                    Host sender;
                    lock (hosts) hosts.TryGetValue(hostname, out sender);
                    byte[] toClients = Body(context.Request);
                    if (sender != null)
                        lock (sender)
                            foreach (Stream stream in sender.Clients.Values) Forward(stream, toClients);
                    Reply(response);
                    return;
                case "/client":
                    Host target;
                    lock (hosts) hosts.TryGetValue(hostname, out target);
                    byte[] toHost = Body(context.Request);
                    if (target == null)
                    {
                        response.StatusCode = 404;
                        break;
                    }
                    lock (target) Forward(target.Stream, toHost);
                    Reply(response);
                    return;
                case "/ping":
                    Reply(response);
                    return;
                default:
                    response.StatusCode = 404;
                    break;
            }
            response.Close();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    // HttpListener sends the headers only with the first bytes of the body, and the program waits
    // for the headers before it sends anything: one byte that starts no frame (the program's reader
    // skips bytes before a frame's marker) opens the stream at once.
    static Stream OpenStream(HttpListenerResponse response)
    {
        response.SendChunked = true;
        response.ContentType = "application/octet-stream";
        response.OutputStream.WriteByte(0);
        response.OutputStream.Flush();
        return response.OutputStream;
    }

    // Keeps a stream's request open; the stream is written by the threads that forward to it.
    static void Wait(Stream stream)
    {
        while (stream.CanWrite)
            Thread.Sleep(1000);
    }

    static byte[] Body(HttpListenerRequest request)
    {
        MemoryStream body = new MemoryStream();
        request.InputStream.CopyTo(body);
        return body.ToArray();
    }

    static void Forward(Stream stream, byte[] data)
    {
        try
        {
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    static void Reply(HttpListenerResponse response)
    {
        response.OutputStream.WriteByte((byte)'1');
        response.Close();
    }
}
