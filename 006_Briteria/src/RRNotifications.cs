using System;
using System.Threading.Tasks;
using rides.protocol;
using UIentities;
using Briteria.Utils;

namespace Briteria.DataLogic
{
    public class RRNotifications : INotifications
    {
        public async Task<ResBase> SetNotificationIpAddress(string NewIpAddr, int port, string DeviceId)
        {
            return await RRWebService.RRBaseTask
                 (new CmdSetUserIpAddress
                 {
                     Token = RRConfig.SessionToken,
                     NewIpAddress = RRConfig.IsLocalConnected ? NewIpAddr : null,
                     Port = port,
                     DeviceUDID = DeviceId
                 });
        }

        public async Task<ResBase> DelNotificationIpAddress(string OldIpAddr, string DeviceId)
        {
            return await RRWebService.RRBaseTask
                (new CmdDelUserIpAddress
                {
                    Token = RRConfig.SessionToken,
                    IpAddress = OldIpAddr,
                    DeviceUDID = DeviceId
                });
        }
    }
}
