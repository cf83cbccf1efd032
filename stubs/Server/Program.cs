// Stand-in for the game's servers (REST API, pub/sub, building tiles), written for this project:
// the HTTP listener on 127.0.0.1 that hands each request to its part, and the console start.
using System.Net;
using System.Text;

namespace StubServer;

public class GameServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly GameApi api = new GameApi();
    readonly PubSub pubsub = new PubSub();

    public GameServer(int port)
    {
        Url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Url);
    }

    public string Url { get; }

    /// <summary>How often power comes back: the game's own interval (GameManager.powerIntervalDuration).</summary>
    public TimeSpan PowerInterval { set { api.PowerInterval = value; } }

    public void Start()
    {
        listener.Start();
        new Thread(Accept) { IsBackground = true, Name = "stub-server" }.Start();
    }

    public void Dispose()
    {
        try { listener.Close(); } catch (ObjectDisposedException) { }
    }

    void Accept()
    {
        while (true)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); }
            catch (Exception) { return; } // listener stopped
            _ = Task.Run(() => Serve(ctx));
        }
    }

    async Task Serve(HttpListenerContext ctx)
    {
        int status = 200;
        string body;
        try
        {
            if ((ctx.Request.HttpMethod == "POST" || ctx.Request.HttpMethod == "PUT") && ctx.Request.ContentLength64 < 0
                && ctx.Request.Headers["Transfer-Encoding"] == null)
                return; // the listener has already answered 411 Length Required
            string raw = ctx.Request.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q), query = q < 0 ? "" : raw.Substring(q + 1);
            string[] s = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string text;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = await reader.ReadToEndAsync();

            if (s.Length > 0 && s[0] == "api")
            {
                var req = new ApiRequest
                {
                    Method = ctx.Request.HttpMethod, Segs = s.Skip(1).ToArray(),
                    Query = ParseForm(query), Form = ParseForm(text), Sid = ctx.Request.Cookies["sid"]?.Value
                };
                (status, body) = api.Handle(req);
                if (req.SetCookie != null) ctx.Response.AppendHeader("Set-Cookie", req.SetCookie);
            }
            else if (s.Length > 0 && s[0] == "pubsub")
                (status, body) = await pubsub.Handle(ctx.Request.HttpMethod, s.Skip(1).ToArray(), text);
            else if (s.Length == 5 && s[0] == "osm" && s[1] == "buildings" && s[4].EndsWith(".json")
                     && int.TryParse(s[2], out int z) && int.TryParse(s[3], out int x)
                     && int.TryParse(s[4].Substring(0, s[4].Length - 5), out int y)
                     && z >= 0 && z <= 24 && x >= 0 && y >= 0 && x < (1 << z) && y < (1 << z))
                body = Geo.Buildings(z, x, y);
            else
                (status, body) = (404, GameApi.Error("Not found"));
        }
        catch (Exception e)
        {
            (status, body) = (500, GameApi.Error(e.Message));
        }

        try
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
        catch (Exception) { } // client gone or server stopped
    }

    /// <summary>Reads "a=1&b=x+y" (form body or query string) into a dictionary.</summary>
    static Dictionary<string, string> ParseForm(string text)
    {
        var fields = new Dictionary<string, string>();
        foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int i = pair.IndexOf('=');
            fields[WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
        }
        return fields;
    }
}

static class Program
{
    static void Main(string[] args)
    {
        int port = 3000;
        for (int i = 0; i < args.Length - 1; i++)
            if (args[i] == "--port") port = int.Parse(args[i + 1]);

        var server = new GameServer(port);
        server.Start();
        Console.WriteLine("listening on " + server.Url);
        Thread.Sleep(Timeout.Infinite);
    }
}
