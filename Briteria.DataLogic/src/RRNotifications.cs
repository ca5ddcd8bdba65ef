/*
 * Registers and removes the address a device uses to receive notifications. Each method forwards
 * its command through RRWebService.RRBaseTask and returns the raw ResBase, so callers must check
 * the response type themselves.
 */
using System;
using System.Threading.Tasks;
using rides.protocol;
using Briteria.Common;
using Briteria.Utils;

namespace Briteria.DataLogic
{
    public class RRNotifications : INotifications
    {
        /// <summary>
        /// The supplied address is sent only when RRConfig.IsLocalConnected is true. Otherwise
        /// NewIpAddress is null, while the port and device id are still sent.
        /// </summary>
        public async Task<ResBase> SetNotificationIpAddress(string NewIpAddr, int port, string DeviceId)
        {
            return await RRWebService.RRBaseTask
                 (new CmdSetUserIpAddress
                 {
                     TokenGuid = AppSettings.SessionToken,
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
                    TokenGuid = AppSettings.SessionToken,
                    IpAddress = OldIpAddr,
                    DeviceUDID = DeviceId
                });
        }
    }
}
