// Stand-in for the game's server (ServerManager.URL): answers the game's modes from memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace GameServer
{
    public class Server
    {
        static readonly JsonSerializerOptions Opts = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly long updated;
        readonly List<Dictionary<string, string>> products;
        readonly object gate = new object();
        readonly Dictionary<string, Dictionary<int, int>> scores = new Dictionary<string, Dictionary<int, int>>();
        readonly Dictionary<string, Dictionary<string, string>> resources = new Dictionary<string, Dictionary<string, string>>();
        readonly Dictionary<string, string> devices = new Dictionary<string, string>();
        readonly Dictionary<string, int> starts = new Dictionary<string, int>();
        TcpListener listener;
        volatile bool stopped;

        public Server(string productsPath)
        {
            using (JsonDocument d = JsonDocument.Parse(File.ReadAllText(productsPath)))
            {
                updated = d.RootElement.GetProperty("updated").GetInt64();
                products = d.RootElement.GetProperty("products").Deserialize<List<Dictionary<string, string>>>();
            }
        }

        public int Start(int port)
        {
            stopped = false;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop() { stopped = true; listener?.Stop(); }

        async Task Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient c = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(c));
                }
            }
            catch (Exception) { }
        }

        async Task Serve(TcpClient c)
        {
            try
            {
                using (c)
                {
                    NetworkStream s = c.GetStream();
                    StreamReader r = new StreamReader(s, Encoding.Latin1);
                    string line;
                    while ((line = await r.ReadLineAsync()) != null)
                    {
                        if (line == "") continue;
                        string h;
                        while (!string.IsNullOrEmpty(h = await r.ReadLineAsync())) { }
                        if (stopped) return;
                        string[] parts = line.Split(' ');
                        string json = parts.Length > 1 ? Handle(parts[1]) : null;
                        byte[] body = Encoding.UTF8.GetBytes(json ?? "");
                        string head = json == null ? "HTTP/1.1 404 Not Found\r\n" : "HTTP/1.1 200 OK\r\nContent-Type: application/json\r\n";
                        byte[] all = Encoding.ASCII.GetBytes(head + "Content-Length: " + body.Length + "\r\n\r\n").Concat(body).ToArray();
                        await s.WriteAsync(all);
                    }
                }
            }
            catch (Exception) { }
        }

        string Handle(string target)
        {
            int q = target.IndexOf('?');
            string path = q < 0 ? target : target.Substring(0, q);
            if (path != "/api.php" && !path.Equals("http://app.catpirate.example/api.php", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("server: 404 " + target);
                return null;
            }
            Dictionary<string, string> a = new Dictionary<string, string>();
            foreach (string kv in (q < 0 ? "" : target.Substring(q + 1)).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int e = kv.IndexOf('=');
                a[Dec(e < 0 ? kv : kv.Substring(0, e))] = e < 0 ? "" : Dec(kv.Substring(e + 1));
            }
            Console.WriteLine("server: " + string.Join(" ", a.Select(x => x.Key + "=" + x.Value)));
            object m;
            lock (gate) m = Answer(a.GetValueOrDefault("mode"), a);
            return m == null ? "{\"status\":1,\"message\":\"Unknown mode\"}" : JsonSerializer.Serialize(new { status = 0, message = m }, Opts);
        }

        static string Dec(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

        object Answer(string mode, Dictionary<string, string> a)
        {
            string id = a.GetValueOrDefault("id", "");
            string[] ids = a.GetValueOrDefault("ids", "").Split(',', StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
            Dictionary<int, int> mine = scores.GetValueOrDefault(id);
            switch (mode)
            {
                case "log": return "ok";
                case "getProductsUpdateTime": return updated;
                case "getProducts":
                    return products.Select(p =>
                    {
                        Dictionary<string, string> row = p.Where(x => x.Key != "name_ru").ToDictionary(x => x.Key, x => x.Value);
                        if (a.GetValueOrDefault("locale") == "Russian" && p.ContainsKey("name_ru")) row["name"] = p["name_ru"];
                        return row;
                    }).ToList();
                case "registerPushDevice":
                    devices[a.GetValueOrDefault("token", "")] = a.GetValueOrDefault("hwid") + " " + a.GetValueOrDefault("platform");
                    return "ok";
                case "missionStart":
                    string t = a.GetValueOrDefault("token", "");
                    starts[t] = starts.GetValueOrDefault(t) + 1;
                    return "ok";
                case "insertScore":
                    if (mine == null) scores[id] = mine = new Dictionary<int, int>();
                    int mission = Int(a, "mission"), score = Int(a, "score");
                    if (!mine.ContainsKey(mission) || mine[mission] < score) mine[mission] = score;
                    return new[] { "true" };
                case "getMissionLeaders":
                    int ms = Int(a, "mission");
                    return ids.Where(i => scores.ContainsKey(i) && scores[i].ContainsKey(ms)).OrderByDescending(i => scores[i][ms])
                        .Select(i => new Dictionary<string, string> { ["id"] = i, ["score"] = scores[i][ms].ToString() }).ToList();
                case "getMapIds":
                    return ids.Where(i => scores.ContainsKey(i) && scores[i].Count > 0)
                        .Select(i => new Dictionary<string, string> { ["id"] = i, ["res"] = scores[i].Keys.Max().ToString() }).ToList();
                case "insertResources":
                    resources[id] = new[] { "coins", "milk", "upgrade_jump", "upgrade_magnet", "upgrade_coins", "upgrade_speed" }
                        .ToDictionary(k => k, k => Int(a, k).ToString());
                    return new[] { "true" };
                case "getResources":
                    return resources.ContainsKey(id) ? new[] { resources[id] } : new Dictionary<string, string>[0];
                case "getMaxLevel":
                    string max = mine == null || mine.Count == 0 ? null : mine.Keys.Max().ToString();
                    return new[] { new Dictionary<string, string> { ["MAX(mission)"] = max } };
            }
            return null;
        }

        static int Int(Dictionary<string, string> a, string k)
        {
            int v;
            int.TryParse(a.GetValueOrDefault(k), out v);
            return v;
        }
    }
}
