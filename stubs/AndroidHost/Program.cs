// Stand-in for the phone: the device's owner and the program's start (DESIGN §3). Sets the device folder and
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
            string data = null, app = null, assembly = "Briteria.UserInterface";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": data = args[i + 1]; break;
                    case "--app": app = args[i + 1]; break;
                    case "--assembly": assembly = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: AndroidHost [--data DIR] [--app APPFOLDER] [--assembly NAME|DLL]");
                        return 2;
                }
            }
            app = app ?? FindUp("010_UserInterface");
            var asm = assembly.EndsWith(".dll") ? Assembly.LoadFrom(Path.GetFullPath(assembly)) : Assembly.Load(assembly);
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
