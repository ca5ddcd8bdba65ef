using System;
using System.Linq;
using Android.App;
using Android.Content;

namespace Briteria.UserInterface.Utils
{
    public static class ServiceHelper
    {
        public static bool IsServiceRunning(Type serviceType)
        {
            var manager = (ActivityManager)Application.Context.GetSystemService(Context.ActivityService);
            // int.MaxValue places no limit on the list. A service matches only when its Java class
            // name equals serviceType.FullName exactly.
            return manager.GetRunningServices(int.MaxValue).Any(s => s.Service.ClassName == serviceType.FullName);
        }
    }
}
