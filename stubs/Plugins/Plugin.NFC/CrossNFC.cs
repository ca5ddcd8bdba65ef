// Stand-in for Plugin.NFC (CrossNFC, INFC, ITagInfo): the device has no NFC hardware, so nothing is supported,
// available or read.
namespace Plugin.NFC
{
    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

    public interface ITagInfo
    {
        string SerialNumber { get; }
    }

    public interface INFC
    {
        bool IsAvailable { get; }
        bool IsEnabled { get; }
        event NdefMessageReceivedEventHandler OnMessageReceived;
        void StartListening();
    }

    public static class CrossNFC
    {
        public static bool IsSupported { get; set; }
        public static bool Legacy { get; set; }
        public static INFC Current { get; } = new NoNfc();

        public static void Init(Android.App.Activity activity) { }
        public static void OnNewIntent(Android.Content.Intent intent) { }
        public static void OnResume() { }

        sealed class NoNfc : INFC
        {
            public bool IsAvailable => false;
            public bool IsEnabled => false;
            public event NdefMessageReceivedEventHandler OnMessageReceived { add { } remove { } }
            public void StartListening() { }
        }
    }
}
