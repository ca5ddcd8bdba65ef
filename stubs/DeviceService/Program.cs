// Stand-in for the park server (DeviceService.asmx): command line of the server stand-in.
using System;
using System.Threading;

namespace Briteria.DeviceService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8089;
            string seed = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--seed")
                    seed = args[i + 1];
            }
            using (var server = DeviceServer.Start(port, seed))
            {
                Console.WriteLine("DeviceService stand-in on " + server.Url + " (Ctrl+C stops it)");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
        }
    }
}
