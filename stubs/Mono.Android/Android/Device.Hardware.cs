// Stand-in: what the device's hardware, its file picker and Google Play services answer (not an Android API), set by the host or
// a test. By default: no fingerprint sensor, no NFC reader, nothing in front of the camera, no Play services.
namespace Android
{
    public static partial class Device
    {
        /// <summary>The device has a fingerprint sensor (Plugin.Fingerprint); a finger is enrolled; a touch is accepted.</summary>
        public static bool FingerprintSensor { get; set; }
        public static bool FingerprintEnrolled { get; set; } = true;
        public static bool FingerprintAccepted { get; set; } = true;

        /// <summary>The device has an NFC reader (Plugin.NFC), switched on or off; while switched on it hands the tags it
        /// reads to the app that listens (NfcListener, set by Plugin.NFC's StartListening; null: none).</summary>
        public static bool NfcReader { get; set; }
        public static bool NfcEnabled { get; set; }
        public static System.Action<string> NfcListener { get; set; }

        /// <summary>What a barcode scan sees (ZXing.Mobile): the text of a code, or an image file decoded by ZXing.
        /// Neither set: the user cancels the scan.</summary>
        public static string ScanText { get; set; }
        public static string ScanImage { get; set; }

        /// <summary>The file the user picks in the system's file picker (Xamarin.Essentials.FilePicker); null: cancels.</summary>
        public static string PickedFile { get; set; }

        /// <summary>The picture or video the camera app takes: copied where the capture intent's MediaStore.ExtraOutput
        /// points when the camera returns Ok (ReturnFromOutside), then cleared.</summary>
        public static string CameraFile { get; set; }

        /// <summary>The Google Play services token (GCM/Instance ID); null: Play services missing.</summary>
        public static string PlayServicesToken { get; set; }
    }
}
