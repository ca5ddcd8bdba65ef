/*
 * Declares async device registration by ip, port and device id, and unregistration by old ip and
 * device id.
 */
using rides.protocol;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public interface INotificationsRepository
    {
        Task<ResBase> RegisterDevice(string ip, int port,string DeviceId);
        Task<ResBase> UnregisterDevice(string oldIp,string DeviceId);

    }
}
