using System.Threading.Tasks;
using rides.protocol;

namespace Briteria.DataLogic
{
    /// <summary>
    /// Registers or drops the address where this device receives notifications.
    /// </summary>
    public interface INotifications
    {
        Task<ResBase> SetNotificationIpAddress(string NewIpAddr, int port, string DeviceId);
        Task<ResBase> DelNotificationIpAddress(string OldIpAddr, string DeviceId);
    }
}
