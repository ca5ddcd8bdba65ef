// Stand-in for Android.OS.Build (Mono.Android): the device's model is the desktop's machine name; the device
// reports Android 11 (API 30).
using System;

namespace Android.OS
{
    public static class Build
    {
        public static readonly string Model = System.Environment.MachineName;
        public static readonly string Manufacturer = "Briteria";
        public static readonly string Device = "desktop";

        public static class VERSION
        {
            public static readonly BuildVersionCodes SdkInt = BuildVersionCodes.R;
        }
    }

    public enum BuildVersionCodes
    {
        M = 23,
        Q = 29,
        R = 30
    }
}
