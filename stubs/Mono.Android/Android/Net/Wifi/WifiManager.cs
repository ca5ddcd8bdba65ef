// Stand-in for Android.Net.Wifi (Mono.Android) and Android.Text.Format.Formatter: the device's Wi-Fi address is
// the loopback address 127.0.0.1.
namespace Android.Net.Wifi
{
    public class WifiInfo : Java.Lang.Object
    {
        /// <summary>127.0.0.1, little-endian as Android gives it.</summary>
        public virtual int IpAddress => 0x0100007f;
    }

    public class WifiManager : Java.Lang.Object
    {
        public virtual WifiInfo ConnectionInfo => new WifiInfo();
    }
}

namespace Android.Text.Format
{
    public sealed class Formatter
    {
        public static string FormatIpAddress(int ipv4Address) =>
            $"{ipv4Address & 0xff}.{(ipv4Address >> 8) & 0xff}.{(ipv4Address >> 16) & 0xff}.{(ipv4Address >> 24) & 0xff}";
    }
}
