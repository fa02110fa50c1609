// Stand-in for the remote render servers of TELBEVEXRenderDialog, on this machine. The dialog
// finds them through STUDIO_RENDER_SERVER_HOST (default 127.0.0.1) at the ports it names:
//   :3002  GET  /availableServer?preview=true        the address of a preview server, as text
//   :3002  POST /render?filename=&mailTo=&param=      a full render: the upload is kept, JSON answer
//   :3005  POST /renderPreview?param=&garvedex=true   a preview: answers a PNG picture of the scene
//   :3015  POST /render_soho?filename=&param=         a catalogue render: answers a PNG picture of the scene
// The body of each POST is the exported COLLADA scene. param is the renderer's comma separated
// option list; --width and --height set the picture's size (a catalogue picture is square unless
// given a height). Uploads are kept in ./uploads with their parameters beside them. The pictures
// are drawn by the photo-real renderer's stand-in (eyesight.exe, copied beside this program, run
// by python3): the scene's triangles, flat shaded, from its camera.
// Usage: mono RenderServer.exe [frontPort previewPort sohoPort]
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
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

            string name = request.QueryString["filename"] ?? (path == "/renderPreview" ? "preview" : "upload");
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            string stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string daePath = Path.Combine(s_uploadDir, stamp + "_" + name + ".dae");
            File.WriteAllBytes(daePath, body);
            File.WriteAllText(Path.ChangeExtension(daePath, ".txt"), request.Url.Query);

            if (path == "/render")
            {
                string json = "{\"result\":\"queued\",\"filename\":\"" + name.Replace("\"", "'") + "\",\"bytes\":" + body.Length + "}";
                Answer(response, "application/json", Encoding.UTF8.GetBytes(json));
                return;
            }
            int width = IntOption(options, "--width", path == "/renderPreview" ? 600 : 2048);
            int height = IntOption(options, "--height", path == "/renderPreview" ? 380 : width);
            byte[] picture = Draw(daePath, width, height);
            if (picture == null)
            {
                response.StatusCode = 500;
                response.Close();
                return;
            }
            Answer(response, "image/png", picture);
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
        // Sent chunked: Mono's HttpWebRequest keeps a connection busy until its response is closed
        // when the whole body came in with the headers (a short Content-Length answer), and the
        // dialog never closes the /availableServer answer, so two previews took both connections
        // it allows to :3002. A chunked body ends with its last chunk, which frees the connection.
        response.SendChunked = true;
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
    /// The scene in daePath drawn by the photo-real renderer's stand-in as a PNG picture; null when
    /// it fails.
    /// </summary>
    static byte[] Draw(string daePath, int width, int height)
    {
        string pngPath = Path.ChangeExtension(daePath, ".png");
        string drawer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eyesight.exe");
        ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + drawer + "\" \"" + daePath + "\" \"" + pngPath + "\" " + width + " " + height + " 1 .png still");
        start.UseShellExecute = false;
        using (Process process = Process.Start(start))
        {
            process.WaitForExit();
            if (process.ExitCode != 0 || !File.Exists(pngPath))
                return null;
        }
        return File.ReadAllBytes(pngPath);
    }
}
