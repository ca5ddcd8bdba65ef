/*
 * Registers or removes a device's notification address through RepoRRManager.RRNotifications. Each
 * method returns a ResException from that call unchanged. Any other result is cast to the matching
 * response type, and its Success flag is wrapped in a BoolRes.
 */
namespace Briteria.BusinessLogic.Repositories
{
    using Briteria.UIEntities.Entities;
    using System;
    using System.Threading.Tasks;

    public class NotificationsRepository : INotificationsRepository
    {
        public async Task<rides.protocol.ResBase> RegisterDevice(string ip, int port, string DeviceId)
        {
            var res = await RepoRRManager.RRNotifications.SetNotificationIpAddress(ip, port, DeviceId);

            //returns res if exception
            if (res is rides.protocol.ResException)
                return res;

            // The cast assumes every non-exception result is a ResSetUserIpAddress. Any other
            // ResBase subtype makes it throw InvalidCastException.
            return new BoolRes { res = ((rides.protocol.ResSetUserIpAddress)res).Success };
        }

        public async Task<rides.protocol.ResBase> UnregisterDevice(string oldIp, string DeviceId)
        {
            var res = await RepoRRManager.RRNotifications.DelNotificationIpAddress(oldIp, DeviceId);


            //returns res if exception
            if (res is rides.protocol.ResException)
                return res;

            // This works the same way as RegisterDevice, but the expected non-exception type here
            // is ResDelUserIpAddress.
            return new BoolRes { res = ((rides.protocol.ResDelUserIpAddress)res).Success };
        }
    }



}
