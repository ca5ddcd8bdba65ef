// Stand-in for the phone: the device's owner and the program's start. Sets the device folder and
// the app's Resources/, Assets/ and Resource class, starts the app's MainLauncher activity and then runs one
// command per stdin line (Android.Device.Command), printing the screen, toasts, dialogs and outside intents.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android;

namespace AndroidHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            string data = null;
            if (args.Length == 2 && args[0] == "--data")
                data = args[1];
            else if (args.Length != 0)
            {
                Console.Error.WriteLine("usage: AndroidHost [--data DIR]");
                return 2;
            }
            var app = FindUp("Briteria.UserInterface");
            var asm = Assembly.Load("Briteria.UserInterface");
            if (data != null)
                Device.Root = data;
            Device.ResourcesDir = Path.Combine(app, "Resources");
            Device.AssetsDir = Path.Combine(app, "Assets");
            Device.AppAssembly = asm;
            Device.ResourceClass = asm.GetTypes().Where(t => t.Name == "Resource" && t.GetNestedType("Layout") != null)
                .OrderBy(t => t.Namespace == asm.GetName().Name ? 0 : 1).FirstOrDefault();
            try
            {
                Device.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: the app did not start: " + ex);
                return 1;
            }
            Console.Write(Device.Command("screen"));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Console.Write(Device.Command(line));
            Device.Stop();
            return 0;
        }

        static string FindUp(string folder)
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, folder)))
                    return Path.Combine(dir.FullName, folder);
            return Path.GetFullPath(folder);
        }
    }
}
