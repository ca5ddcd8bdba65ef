// Stand-in for Android.Net.ConnectivityManager and NetworkInfo (Mono.Android): the device always has one
// connected Wi-Fi network (whether the park's server answers is the app's own check).
namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    public class Network : Java.Lang.Object
    {
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public virtual bool IsConnected => true;
        public virtual bool IsConnectedOrConnecting => true;
        public virtual ConnectivityType Type => ConnectivityType.Wifi;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        static readonly Network Wifi = new Network();

        public virtual Network[] GetAllNetworks() => new[] { Wifi };
        public virtual NetworkInfo GetNetworkInfo(Network network) => new NetworkInfo();
        public virtual NetworkInfo[] GetAllNetworkInfo() => new[] { new NetworkInfo() };
    }
}

namespace Android.Telephony
{
    // Stand-in for Android.Telephony.TelephonyManager (Mono.Android): the device id kept in the device folder.
    public class TelephonyManager : Java.Lang.Object
    {
        public virtual string DeviceId => Device.DeviceId;
    }
}

namespace Android
{
    // Stand-in for Android.Manifest (Mono.Android): the permission names the app asks for.
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
