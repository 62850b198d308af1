// Starts the game as the Unity player would: the settings, the first scene, then the frame loop
// with typed commands from standard input.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.json");
            HostApp.Configure(HostSettings.Load(path));
            HostApp.RealTime = true;
            HostApp.Boot();
            HostApp.Run(Console.In);
        }
    }
}
