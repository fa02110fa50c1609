// Stand-in for the program's online services on this machine: the catalogue (part colours,
// weights, price guides, set inventories, currencies), the account (sign in with the stand-in's
// own test account from data.json; wanted lists and model uploads need a signed-in user), the
// analytics sink, banners, Sketchfab (token and model upload), and the update server (version
// info, packages from the folder "updates"). Answers come from data.json.
// Usage: mono OnlineServices.exe [port] [data.json]   (default 6030, the program's STUDIO_SERVICE_URL default)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using LitJson;

static class Program
{
    static JsonData data;
    static readonly HashSet<string> signedIn = new HashSet<string>();
    static readonly HashSet<string> tokens = new HashSet<string>();
    static int nextId = 1;
    static string dataFolder;

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 6030;
        string dataPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
        data = JsonMapper.ToObject(File.ReadAllText(dataPath));
        dataFolder = Path.GetDirectoryName(Path.GetFullPath(dataPath));

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("online services stand-in on port " + port);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            new Thread(() => Handle(context)).Start();
        }
    }

    static void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string body = new StreamReader(request.InputStream).ReadToEnd();
        string path = request.Url.AbsolutePath;
        int status = 200;
        string answer;
        try
        {
            lock (data)
            {
                answer = Answer(request, path, body, ref status);
            }
        }
        catch (Exception e)
        {
            status = 400;
            answer = "{}";
            Console.WriteLine(path + ": " + e.Message);
        }

        byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
        // Update packages are files in the folder "updates" beside data.json, named as asked.
        string package = Path.Combine(dataFolder, "updates", Path.GetFileName(path));
        if ((path.StartsWith("/update/allinone/") || path.StartsWith("/update/patch/")) && File.Exists(package))
        {
            status = 200;
            bytes = File.ReadAllBytes(package);
        }
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    static string Answer(HttpListenerRequest request, string path, string body, ref int status)
    {
        string user = request.Headers["X-User-Id"];
        switch (path)
        {
            case "/ping":
            case "/events":
                return "{}";
            case "/currencies":
                return data["currencies"].ToJson();
            case "/banners":
                return data["banners"].ToJson();
            case "/update/versioninfo":
                return data["update"].ToJson();
            case "/items/price_guides":
                {
                    JsonData asked = JsonMapper.ToObject(body);
                    StringBuilder sb = new StringBuilder("[");
                    for (int i = 0; i < asked.Count; i++)
                    {
                        string key = asked[i]["item"]["no"] + "_" + asked[i]["color_id"];
                        sb.Append(i > 0 ? "," : "").Append(data["priceGuides"].Keys.Contains(key) ? data["priceGuides"][key].ToJson() : "null");
                    }
                    return sb.Append("]").ToString();
                }
            case "/studio/known_colors":
                {
                    JsonData asked = JsonMapper.ToObject(body);
                    JsonData result = new JsonData();
                    result.SetJsonType(JsonType.Object);
                    for (int i = 0; i < asked.Count; i++)
                    {
                        string no = asked[i]["id"].ToString();
                        if (data["items"].Keys.Contains(no))
                            result[no] = data["items"][no];
                    }
                    return result.ToJson();
                }
            case "/account/login":
                {
                    JsonData asked = JsonMapper.ToObject(body);
                    foreach (JsonData account in data["accounts"])
                    {
                        if (account["userId"].ToString() == asked["userId"].ToString() && account["password"].ToString() == asked["password"].ToString())
                        {
                            signedIn.Add(account["userId"].ToString());
                            JsonData answer = new JsonData();
                            answer["userName"] = account["userName"].ToString();
                            return answer.ToJson();
                        }
                    }
                    status = 401;
                    return "{}";
                }
            case "/account/logout":
                signedIn.Remove(user ?? "");
                return "{}";
            case "/wantedlists":
            case "/mymodels":
                if (user == null || !signedIn.Contains(user))
                {
                    status = 401;
                    return "{}";
                }
                return "{\"id\":" + (nextId++) + ",\"progress\":\"done\"}";
            case "/oauth2/token/":
                {
                    var form = System.Web.HttpUtility.ParseQueryString(body);
                    foreach (JsonData account in data["sketchfabAccounts"])
                    {
                        if (account["username"].ToString() == form["username"] && account["password"].ToString() == form["password"])
                        {
                            string token = Guid.NewGuid().ToString("N");
                            tokens.Add(token);
                            return "{\"access_token\":\"" + token + "\"}";
                        }
                    }
                    status = 401;
                    return "{}";
                }
            case "/v3/models":
                {
                    string auth = request.Headers["Authorization"] ?? "";
                    if (!auth.StartsWith("Bearer ") || !tokens.Contains(auth.Substring(7)))
                    {
                        status = 401;
                        return "{}";
                    }
                    status = 201;
                    return "{\"uid\":\"" + (nextId++) + "\"}";
                }
        }

        if (path.StartsWith("/studio/subsets/"))
        {
            string key = Uri.UnescapeDataString(path.Substring("/studio/subsets/".Length));
            return data["sets"].Keys.Contains(key) ? data["sets"][key].ToJson() : "[]";
        }

        status = 404;
        return "{}";
    }
}
