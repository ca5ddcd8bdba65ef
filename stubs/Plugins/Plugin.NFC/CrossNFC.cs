// Stand-in for Plugin.NFC (CrossNFC, INFC, ITagInfo): the device's NFC reader, when the host gives it one
// (Android.Device.NfcReader/NfcEnabled). While the app listens, each tag the reader reads (the host's "nfctag")
// reaches the app's OnMessageReceived handlers, its identifier as the serial number.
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
        static Nfc _current;

        public static bool IsSupported => Android.Device.NfcReader;
        public static bool Legacy { get; set; }

        /// <summary>One per running app: a new start of the app has no handlers yet, as a new process.</summary>
        public static INFC Current => _current != null && _current.App == Android.Device.App ? _current : (_current = new Nfc());

        public static void Init(Android.App.Activity activity) { }
        public static void OnNewIntent(Android.Content.Intent intent) { }
        public static void OnResume() { }

        sealed class Nfc : INFC
        {
            public readonly Android.App.Application App = Android.Device.App;
            public bool IsAvailable => Android.Device.NfcReader;
            public bool IsEnabled => Android.Device.NfcEnabled;
            public event NdefMessageReceivedEventHandler OnMessageReceived;
            public void StartListening() => Android.Device.NfcListener = id => OnMessageReceived?.Invoke(new TagInfo(id));
        }

        sealed class TagInfo : ITagInfo
        {
            public TagInfo(string serialNumber) => SerialNumber = serialNumber;
            public string SerialNumber { get; }
        }
    }
}
