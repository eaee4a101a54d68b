// Stand-in for the game's stats server (log3d.php) and level server (the levels/_NNN.csv path in BuildManager), answering as the proxy that the game's WWW requests go through.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

public class StatsServer
{
    private const string NotFound = "<html><body><h1>404 Not Found</h1></body></html>";
    private static readonly Regex LevelFile = new Regex(@"/levels/(_\d+\.csv)$");
    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<string, int> counts = new Dictionary<string, int>();
    private readonly string levelsFolder;
    private Thread thread;

    public StatsServer(int port, string levelsFolder)
    {
        Port = port;
        this.levelsFolder = levelsFolder;
        listener.Prefixes.Add("http://+:" + port + "/");
    }

    public int Port { get; }

    public void Start()
    {
        listener.Start();
        thread = new Thread(Serve) { IsBackground = true };
        thread.Start();
    }

    public void Stop()
    {
        listener.Close();
        thread?.Join(1000);
    }

    /// <summary>How many times status (success, fail or reached) was sent for level.</summary>
    public int Count(string level, string status)
    {
        lock (counts)
        {
            return counts.GetValueOrDefault(level + "|" + status);
        }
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
            catch (Exception)
            {
                return;
            }
            try
            {
                Answer(context);
            }
            catch (Exception e)
            {
                Console.WriteLine("error " + context.Request.RawUrl + " " + e.Message);
            }
        }
    }

    private void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath;
        Match file = LevelFile.Match(path);
        string body = null;
        if (path.EndsWith("/log3d.php"))
        {
            body = Stats(request.QueryString["level"] ?? "", request.QueryString["status"]);
        }
        else if (file.Success && File.Exists(Path.Combine(levelsFolder, file.Groups[1].Value)))
        {
            body = File.ReadAllText(Path.Combine(levelsFolder, file.Groups[1].Value));
        }
        int code = body == null ? 404 : 200;
        byte[] bytes = Encoding.UTF8.GetBytes(body ?? NotFound);
        HttpListenerResponse response = context.Response;
        response.StatusCode = code;
        response.ContentType = body == null ? "text/html; charset=utf-8" : "text/plain; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.Close();
        Console.WriteLine(request.HttpMethod + " " + request.RawUrl + " " + code);
    }

    private string Stats(string level, string status)
    {
        lock (counts)
        {
            if (status == "success" || status == "fail" || status == "reached")
            {
                counts[level + "|" + status] = Count(level, status) + 1;
                return "ok";
            }
            if (status != "data")
            {
                return null;
            }
            int reached = Count(level, "reached");
            return reached == 0 ? "|" : Count(level, "success") + "|" + reached;
        }
    }

    public static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.WriteLine("usage: Server PORT [LEVELS_FOLDER]");
            return 2;
        }
        string folder = args.Length > 1 ? args[1] : "src/Resources/Levels";
        StatsServer server = new StatsServer(port, folder);
        ManualResetEvent stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
        server.Start();
        Console.WriteLine("listening on port " + port + ", levels from " + Path.GetFullPath(folder));
        stop.WaitOne();
        server.Stop();
        return 0;
    }
}
