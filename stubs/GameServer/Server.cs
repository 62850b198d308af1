// Stands in for the game's servers on this machine (127.0.0.1 only), HTTP part: the API route, the
// version manifest, bundle list and the tables and resources bundles for AssetBundleUpdater, photo uploads and downloads,
// and the outside hosts the client names (region lookup, short link, QR code), which the engine
// stand-in's host map points here. A minimal HTTP/1.1 server on a TcpListener, one request per connection.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
    /// <summary>Knobs; set them before Start (those read by the store: before Reset).</summary>
    public class ServerSettings
    {
        public string BundleIdentifier = "com.example.slither", AppVersion = "1.0.0";
        public int VersionCode = 1;
        public bool FailVersion;          // version.xml answers 500: the client's start-up error box
        public bool FailBundles;          // the bundles themselves answer 500: a failed download at start-up
        public int BundlePadBytes;        // padding in the tables bundle; over 5242880 the client asks before downloading
        public string PhoneCode = "1234"; // the code 50010 hands out; null: 4 random digits
        public bool SeedPlayers = true;   // Alice/secret1, Bob/secret2, Carol/secret3
        public int DefaultSkin = 1, StartGold = 1000, StartDiamonds = 50, StartCoupons = 5, RegisterDiamonds = 20, FreeRenameSeconds = 7 * 86400;
        public int FlowerCostCoin = 10, VoiceChatCostCoin = 5, RedPointGradeLimit = 5, GameRewardCoins = 20, ShareRewardLimit = 10, ShareRewardDiamonds = 10;
        public bool EnableSharing = true, EnableExchange = true, SeasonSummary;
        public int PhotoReview = (int)GameMessages.PhotoReviewState.Finish;
        public string Notice = "Welcome to the arena!\nEat, grow and keep clear of the other heads.", Contact1 = "support@example.com", Contact2 = "forum.example.com";
        public int ErrorMsg, ErrorCode;   // the next request of msg_id ErrorMsg answers errorCode ErrorCode
        public int BrokenCalls;           // the next so many API calls answer HTTP 500 (a network error for the client)
        public bool NoUploadSign;         // 30020 hands out an empty sign
        public string GameHost = "127.0.0.1";
        public int TcpPort = 18081, UdpPort = 18082;   // handed out in the start-game answer (LightNet)
    }

    public class Server
    {
        public ServerSettings Settings = new ServerSettings();
        public Store Store { get; private set; }
        public LightNetServer Match { get; private set; }   // the match: LightNet TCP/UDP (LightNet.cs)
        public Action<string> Log;
        public string TablesDir;
        public int HttpPort { get; private set; }
        public string HttpBase { get { return "http://127.0.0.1:" + HttpPort; } }

        TcpListener m_Listener;
        readonly Dictionary<string, KeyValuePair<byte[], string>> m_Bundles = new Dictionary<string, KeyValuePair<byte[], string>>();   // name -> bytes, hash
        int m_BundlePad;
        static readonly DateTimeOffset Stamp = new DateTimeOffset(2016, 1, 1, 0, 0, 0, TimeSpan.Zero);
        static readonly string[][] Regions = { new[] { "110000", "Beijing" }, new[] { "310000", "Shanghai" }, new[] { "440000", "Guangdong" }, new[] { "330000", "Zhejiang" } };

        /// <summary>tablesDir: the CSV tables for the bundle; by default src/Tables (or the copy in Tables) above the program or the working folder.</summary>
        public Server(string tablesDir = null)
        {
            TablesDir = tablesDir ?? FindTables(AppContext.BaseDirectory) ?? FindTables(Directory.GetCurrentDirectory());
            Match = new LightNetServer(this);
            Reset();
        }

        static string FindTables(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
                foreach (string t in new[] { Path.Combine(d.FullName, "src", "Tables"), Path.Combine(d.FullName, "Tables") })
                    if (File.Exists(Path.Combine(t, "Localization.csv")))
                        return t;
            return null;
        }

        /// <summary>The Art folder beside the tables or above them (a build output holds it at its top).</summary>
        static string FindArt(string tables)
        {
            for (var d = tables == null ? null : Directory.GetParent(tables); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Art")))
                    return Path.Combine(d.FullName, "Art");
            return null;
        }

        /// <summary>Listens on 127.0.0.1:httpPort, a free port when 0.</summary>
        public void Start(int httpPort = 0)
        {
            var listener = new TcpListener(IPAddress.Loopback, httpPort);
            listener.Start();
            m_Listener = listener;
            HttpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Free ports for the match too when the HTTP port is picked (tests); the start-game answer names them.
            Match.Start(httpPort == 0 ? 0 : Settings.TcpPort, httpPort == 0 ? 0 : Settings.UdpPort);
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient c = await listener.AcceptTcpClientAsync();
                        _ = Task.Run(() => Serve(c));
                    }
                }
                catch (Exception) { }   // stopped
            });
        }

        public void Stop()
        {
            if (m_Listener != null) m_Listener.Stop();
            m_Listener = null;
            Match.Stop();
        }

        /// <summary>A new store (seeded again), a rebuilt bundle, no matches.</summary>
        public void Reset()
        {
            lock (this)
            {
                Store = new Store(this);
                m_Bundles.Clear();
            }
            Match.Reset();
        }

        class Request
        {
            public string Method, Path, Ip;
            public NameValueCollection Query;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body;
            public string Header(string name) { string v; return Headers.TryGetValue(name, out v) ? v : ""; }
        }

        class Response
        {
            public int Status;
            public string Type;
            public byte[] Body;
            public Response(int status, string type, byte[] body) { Status = status; Type = type; Body = body; }
            public Response(string text, string type = "text/plain; charset=utf-8", int status = 200) : this(status, type, Encoding.UTF8.GetBytes(text)) { }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream ns = client.GetStream();
                    var s = new BufferedStream(ns);
                    var r = new Request { Ip = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString() };
                    string[] first = ReadLine(s).Split(' ');
                    for (string l; (l = ReadLine(s)).Length > 0;)
                    {
                        int i = l.IndexOf(':');
                        if (i > 0) r.Headers[l.Substring(0, i).Trim()] = l.Substring(i + 1).Trim();
                    }
                    string target = first.Length > 1 ? first[1] : "/";
                    if (target.StartsWith("http")) target = new Uri(target).PathAndQuery;
                    int qi = target.IndexOf('?');
                    r.Method = first[0];
                    r.Path = qi < 0 ? target : target.Substring(0, qi);
                    r.Query = HttpUtility.ParseQueryString(qi < 0 ? "" : target.Substring(qi + 1));
                    if (r.Header("Expect").StartsWith("100"))
                        ns.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    r.Body = ReadBody(s, r);
                    Response res;
                    try { res = Route(r); }
                    catch (Exception e) { Log?.Invoke("server error: " + e); res = new Response(e.Message, status: 500); }
                    string head = "HTTP/1.1 " + res.Status + (res.Status == 200 ? " OK" : " Error") + "\r\nContent-Type: " + res.Type +
                        "\r\nContent-Length: " + res.Body.Length + "\r\nConnection: close\r\n\r\n";
                    ns.Write(Encoding.ASCII.GetBytes(head));
                    ns.Write(res.Body);
                    ns.Flush();
                }
                catch (Exception) { }   // the client went away
            }
        }

        static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            for (int b; (b = s.ReadByte()) != '\n';)
            {
                if (b < 0) throw new EndOfStreamException();
                if (b != '\r') sb.Append((char)b);
            }
            return sb.ToString();
        }

        static byte[] ReadBody(Stream s, Request r)
        {
            var ms = new MemoryStream();
            if (r.Header("Transfer-Encoding").Contains("chunked"))
            {
                for (int n; (n = Convert.ToInt32(ReadLine(s).Split(';')[0].Trim(), 16)) > 0; ReadLine(s))
                    Copy(s, ms, n);
                while (ReadLine(s).Length > 0) { }
            }
            else if (r.Header("Content-Length").Length > 0)
                Copy(s, ms, int.Parse(r.Header("Content-Length")));
            return ms.ToArray();
        }

        static void Copy(Stream s, MemoryStream ms, int n)
        {
            var b = new byte[n];
            s.ReadExactly(b);
            ms.Write(b);
        }

        /// <summary>Parts of a multipart/form-data body by field name.</summary>
        static Dictionary<string, byte[]> Multipart(byte[] body, string contentType)
        {
            var parts = new Dictionary<string, byte[]>();
            int bi = contentType.IndexOf("boundary=");
            if (bi < 0) return parts;
            byte[] sep = Encoding.ASCII.GetBytes("--" + contentType.Substring(bi + 9).Trim('"', ' '));
            byte[] crlf2 = { 13, 10, 13, 10 };
            int i = body.AsSpan().IndexOf(sep);
            while (i >= 0)
            {
                int start = i + sep.Length;
                int headEnd = body.AsSpan(start).IndexOf(crlf2);
                if (headEnd < 0) break;
                headEnd += start;
                int next = body.AsSpan(headEnd + 4).IndexOf(sep);
                if (next < 0) break;
                next += headEnd + 4;
                Match m = Regex.Match(Encoding.UTF8.GetString(body, start, headEnd - start), "name=\"([^\"]*)\"");
                if (m.Success) parts[m.Groups[1].Value] = body.AsSpan(headEnd + 4, Math.Max(0, next - 2 - headEnd - 4)).ToArray();
                i = next;
            }
            return parts;
        }

        Response Route(Request r)
        {
            if (r.Method == "POST" && r.Path.StartsWith("/upload/"))
                return Upload(r);
            if (r.Method == "POST")
            {
                // The game API (the client posts to HttpBase + "/game"): form fields msg_id and msg.
                NameValueCollection form = new NameValueCollection();
                if (r.Header("Content-Type").StartsWith("multipart/"))
                    foreach (var part in Multipart(r.Body, r.Header("Content-Type"))) form[part.Key] = Encoding.UTF8.GetString(part.Value);
                else
                    form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(r.Body));
                int id;
                int.TryParse(form["msg_id"], out id);
                lock (this)
                    if (Settings.BrokenCalls > 0) { Settings.BrokenCalls--; return new Response("broken for a test", status: 500); }
                return new Response(Store.Handle(id, form["msg"], r.Ip), "application/json; charset=utf-8");
            }
            switch (r.Path)
            {
                case "/version.xml":
                    if (Settings.FailVersion) return new Response("version unavailable", status: 500);
                    return new Response("<versions>\n  <app name=\"" + Settings.BundleIdentifier + "\">\n    <version>" + Settings.AppVersion + "</version>\n" +
                        "    <bundleVersionCode>" + Settings.VersionCode + "</bundleVersionCode>\n    <updateURL>" + HttpBase + "/update</updateURL>\n" +
                        "    <assetBundlesURL>" + HttpBase + "/bundles/bundles</assetBundlesURL>\n  </app>\n</versions>\n", "text/xml; charset=utf-8");
                case "/bundles/bundles":
                    var bundles = new[] { "tables", "resources" }.Select(n => { var b = Bundle(n); return new { name = n, size = b.Key.Length, hash = b.Value }; }).ToArray();
                    return new Response(JsonSerializer.Serialize(new { bundles }), "application/json");
                case "/bundles/tables":
                case "/bundles/resources":
                    if (Settings.FailBundles) return new Response("bundle unavailable", status: 500);
                    return new Response(200, "application/octet-stream", Bundle(r.Path.Substring("/bundles/".Length)).Key);
                case "/service/getIpInfo.php":
                    // The region service: a region per address, from the ids RegionMap.csv names.
                    IPAddress a;
                    if (!IPAddress.TryParse(r.Query["ip"] ?? "", out a)) return new Response("{\"code\":1}", "application/json");
                    string[] reg = Regions[a.GetAddressBytes().Sum(x => x) % Regions.Length];
                    return new Response(JsonSerializer.Serialize(new { code = 0, data = new { country = "China", region = reg[1], country_id = "CN", region_id = reg[0] } }), "application/json");
                case "/urls/add.text":
                    // The link shortener: the body is the short link.
                    return new Response("http://50r.cn/" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(r.Query["url"] ?? ""))).Substring(0, 6).ToLowerInvariant());
                case "/wwei.html":
                    // The QR code service: an answer naming an image served below.
                    string data = r.Query["data"] ?? "";
                    var qr = new { qr_filepath = HttpBase + "/qr.png?data=" + Uri.EscapeDataString(data), qr_data = data, new_descr = "", new_version = 0 };
                    return new Response(JsonSerializer.Serialize(new { status = 0, msg = "ok", data = qr }), "application/json");
                case "/qr.png":
                    return new Response(200, "image/png", QRCoder.PngByteQRCodeHelper.GetQRCode(r.Query["data"] ?? "", QRCoder.QRCodeGenerator.ECCLevel.M, 4));
            }
            if (r.Path.StartsWith("/photos/"))
            {
                // /photos/{id}/icon.jpg or full.jpg
                string[] seg = r.Path.Split('/');
                int id;
                Photo ph;
                lock (Store)
                    if (seg.Length == 4 && int.TryParse(seg[2], out id) && Store.Photos.TryGetValue(id, out ph))
                    {
                        byte[] img = seg[3].StartsWith("icon") ? ph.Icon : ph.Full;
                        if (img != null) return new Response(200, "image/jpeg", img);
                    }
            }
            return new Response("not found", status: 404);
        }

        /// <summary>The photo store's upload: multipart POST to the URL 30020 handed out, Authorization = its sign.</summary>
        Response Upload(Request r)
        {
            string[] seg = r.Path.Split('/');   // "", "upload", id, icon|full
            int id, code = 0;
            string message = "ok";
            Photo ph;
            lock (Store)
            {
                byte[] file;
                if (seg.Length != 4 || !int.TryParse(seg[2], out id) || !Store.Photos.TryGetValue(id, out ph)) { code = -1; message = "unknown upload"; }
                else if (r.Header("Authorization") != ph.Sign) { code = -2; message = "bad sign"; }
                else if (!Multipart(r.Body, r.Header("Content-Type")).TryGetValue("fileContent", out file)) { code = -3; message = "no file"; }
                else if (seg[3] == "icon") ph.Icon = file;
                else ph.Full = file;
            }
            return new Response(JsonSerializer.Serialize(new { code, message }), "application/json");
        }

        /// <summary>
        /// A bundle in the engine stand-in's format (a ZIP) and its hash, built once: "tables" of the CSV files, or
        /// "resources" of the blank art and music in the Art folder beside the tables.
        /// </summary>
        KeyValuePair<byte[], string> Bundle(string name)
        {
            lock (this)
            {
                if (m_BundlePad != Settings.BundlePadBytes)
                    m_Bundles.Clear();
                KeyValuePair<byte[], string> built;
                if (m_Bundles.TryGetValue(name, out built))
                    return built;
                bool tables = name == "tables";
                var ms = new MemoryStream();
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    string dir = tables ? TablesDir : FindArt(TablesDir);
                    var files = !Directory.Exists(dir) ? new string[0] : Directory.GetFiles(dir, tables ? "*.csv" : "*").OrderBy(f => f, StringComparer.Ordinal).ToArray();
                    foreach (string f in files)
                        Add(zip, Path.GetFileName(f), File.ReadAllBytes(f), CompressionLevel.Optimal);
                    if (tables && Settings.BundlePadBytes > 0)
                        Add(zip, "padding.bin", new byte[Settings.BundlePadBytes], CompressionLevel.NoCompression);
                }
                m_BundlePad = Settings.BundlePadBytes;
                var bytes = ms.ToArray();
                return m_Bundles[name] = new KeyValuePair<byte[], string>(bytes, Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant());
            }
        }

        static void Add(ZipArchive zip, string name, byte[] bytes, CompressionLevel level)
        {
            ZipArchiveEntry e = zip.CreateEntry(name, level);
            e.LastWriteTime = Stamp;
            using (Stream o = e.Open()) o.Write(bytes);
        }
    }
}
