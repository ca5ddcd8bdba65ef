/*
 * Holds a device identifier and whether it came from TelephonyManager.
 */
namespace Briteria.UserInterface.Pages
{
    public class UniqueData
    {
        public string DeviceId { get; set; }
        public bool IsImei { get; set; }
    }
}
