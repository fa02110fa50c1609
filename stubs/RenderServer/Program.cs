// Stand-in for the remote render servers of TELBEVEXRenderDialog, on this machine. The dialog
// finds them through STUDIO_RENDER_SERVER_HOST (default 127.0.0.1) at the ports it names:
//   :3002  GET  /availableServer?preview=true        the address of a preview server, as text
//   :3002  POST /render?filename=&mailTo=&param=      a full render: the upload is kept, JSON answer
//   :3005  POST /renderPreview?param=&garvedex=true   a preview: answers a PNG picture
//   :3015  POST /render_soho?filename=&param=         a catalogue render: the upload is kept, JSON answer
// The body of each POST is the exported COLLADA scene. param is the renderer's comma separated
// option list; --width and --height set the picture's size. Uploads are kept in ./uploads with
// their parameters beside them.
// Usage: mono RenderServer.exe [frontPort previewPort sohoPort]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;

static class Program
{
    static string s_uploadDir;

    static void Main(string[] args)
    {
        int frontPort = args.Length > 0 ? int.Parse(args[0]) : 3002;
        int previewPort = args.Length > 1 ? int.Parse(args[1]) : 3005;
        int sohoPort = args.Length > 2 ? int.Parse(args[2]) : 3015;
        s_uploadDir = Path.GetFullPath("uploads");
        Directory.CreateDirectory(s_uploadDir);

        HttpListener listener = new HttpListener();
        foreach (int port in new[] { frontPort, previewPort, sohoPort })
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("render server stand-in on ports " + frontPort + ", " + previewPort + ", " + sohoPort);
        string previewAddr = "http://127.0.0.1:" + previewPort;

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Handle(context, previewAddr));
        }
    }

    static void Handle(HttpListenerContext context, string previewAddr)
    {
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;
        try
        {
            string path = request.Url.AbsolutePath;
            if (path == "/availableServer")
            {
                Answer(response, "text/plain", Encoding.UTF8.GetBytes(previewAddr));
                return;
            }
            if (request.HttpMethod != "POST" || (path != "/render" && path != "/renderPreview" && path != "/render_soho"))
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            Dictionary<string, string> options = ParseParam(request.QueryString["param"]);

            if (path == "/renderPreview")
            {
                int width = IntOption(options, "--width", 600);
                int height = IntOption(options, "--height", 380);
                Answer(response, "image/png", Png(width, height, body.Length));
                return;
            }

            string name = request.QueryString["filename"] ?? "upload";
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            string stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string daePath = Path.Combine(s_uploadDir, stamp + "_" + name + ".dae");
            File.WriteAllBytes(daePath, body);
            File.WriteAllText(Path.ChangeExtension(daePath, ".txt"), request.Url.Query);
            string json = "{\"result\":\"queued\",\"filename\":\"" + name.Replace("\"", "'") + "\",\"bytes\":" + body.Length + "}";
            Answer(response, "application/json", Encoding.UTF8.GetBytes(json));
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            try { response.StatusCode = 500; response.Close(); } catch { }
        }
    }

    static void Answer(HttpListenerResponse response, string contentType, byte[] data)
    {
        response.ContentType = contentType;
        response.ContentLength64 = data.Length;
        response.OutputStream.Write(data, 0, data.Length);
        response.Close();
    }

    static Dictionary<string, string> ParseParam(string param)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        if (string.IsNullOrEmpty(param))
            return result;
        string[] tokens = param.Split(',');
        for (int i = 0; i < tokens.Length; i++)
        {
            if (!tokens[i].StartsWith("--"))
                continue;
            string value = (i + 1 < tokens.Length && !tokens[i + 1].StartsWith("--")) ? tokens[i + 1] : string.Empty;
            result[tokens[i]] = value;
        }
        return result;
    }

    static int IntOption(Dictionary<string, string> options, string key, int fallback)
    {
        string value;
        int result;
        if (options.TryGetValue(key, out value) && int.TryParse(value, out result) && result > 0 && result <= 8192)
            return result;
        return fallback;
    }

    /// <summary>
    /// A light grey picture with a darker band whose width follows the size of the upload, so
    /// different scenes give different pictures.
    /// </summary>
    static byte[] Png(int width, int height, int uploadSize)
    {
        int band = Math.Max(1, Math.Min(width, uploadSize % width + 1));
        byte[] raw = new byte[(width * 3 + 1) * height];
        for (int y = 0; y < height; y++)
        {
            int row = y * (width * 3 + 1);
            raw[row] = 0;
            for (int x = 0; x < width; x++)
            {
                byte v = (byte)((x < band && y > height / 3 && y < height * 2 / 3) ? 120 : 220);
                raw[row + 1 + x * 3] = v;
                raw[row + 2 + x * 3] = v;
                raw[row + 3 + x * 3] = v;
            }
        }
        using (MemoryStream png = new MemoryStream())
        {
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            WriteInt(ihdr, 0, width);
            WriteInt(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", Zlib(raw));
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
    }

    static byte[] Zlib(byte[] data)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            ms.WriteByte(0x78); ms.WriteByte(0x9C);
            using (DeflateStream deflate = new DeflateStream(ms, CompressionMode.Compress, true))
                deflate.Write(data, 0, data.Length);
            uint a = 1, b = 0;
            foreach (byte d in data) { a = (a + d) % 65521; b = (b + a) % 65521; }
            byte[] adler = new byte[4];
            WriteInt(adler, 0, (int)((b << 16) | a));
            ms.Write(adler, 0, 4);
            return ms.ToArray();
        }
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] len = new byte[4];
        WriteInt(len, 0, data.Length);
        s.Write(len, 0, 4);
        byte[] typeBytes = Encoding.ASCII.GetBytes(type);
        s.Write(typeBytes, 0, 4);
        s.Write(data, 0, data.Length);
        byte[] crc = new byte[4];
        WriteInt(crc, 0, (int)Crc(typeBytes, data));
        s.Write(crc, 0, 4);
    }

    static uint Crc(byte[] type, byte[] data)
    {
        uint c = 0xFFFFFFFF;
        foreach (byte[] part in new[] { type, data })
            foreach (byte d in part)
            {
                c ^= d;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
        return c ^ 0xFFFFFFFF;
    }

    static void WriteInt(byte[] b, int offset, int v)
    {
        b[offset] = (byte)(v >> 24); b[offset + 1] = (byte)(v >> 16); b[offset + 2] = (byte)(v >> 8); b[offset + 3] = (byte)v;
    }
}
