// The host's settings file (settings.json): server on this machine, outside hosts mapped to it,
// Application values, screen size and the data folder.
using System.IO;
using System.Text.Json;

namespace Host
{
    public class HostSettings
    {
        public string ServerHost = "127.0.0.1";
        public int HttpPort = 18080;
        public int TcpPort = 18081;
        public int UdpPort = 18082;
        public string[] OutsideHosts = new string[0];
        public string Version = "1.0.0";
        public int VersionCode = 1;
        public string BundleIdentifier = "com.example.slither";
        public string Platform = "Android";
        public string Reachability = "ReachableViaLocalAreaNetwork";
        public int ScreenWidth = 720;
        public int ScreenHeight = 1280;
        public float Dpi = 320;
        public string DataFolder = "data";
        public string TablesFolder = "";
        public string PickerImage = "";
        public int FrameRate = 30;

        public string HttpBase { get { return "http://" + ServerHost + ":" + HttpPort; } }

        public static HostSettings Load(string path)
        {
            if (!File.Exists(path))
                return new HostSettings();
            // Settings are public fields, which System.Text.Json ignores unless IncludeFields is
            // on. Comments in the file are skipped. Keys missing from the file keep the defaults
            // above.
            return JsonSerializer.Deserialize<HostSettings>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip });
        }
    }
}
