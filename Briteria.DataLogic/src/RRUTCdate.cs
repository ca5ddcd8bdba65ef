/*
 * Gets the server's current UTC time by sending a CmdGetServerUtcNow that carries
 * AppSettings.SessionToken, either through the given DeviceServiceClient or through
 * RRWebService.RRBaseTask.
 */
using Briteria.WebServiceBKGround;
using rides.protocol;
using System;
using System.Threading.Tasks;
using Briteria.Common;
using Briteria.Utils;

namespace Briteria.DataLogic
{
    public class RRUTCdate : IUtCdate
    {
        public async Task<DateTime> GetUtCdate(Briteria.WebServiceBKGround.DeviceServiceClient deviceService = null)
        {
            CmdGetServerUtcNow _getDate = new CmdGetServerUtcNow();
            _getDate.TokenGuid = AppSettings.SessionToken;
            ResBase result;
            if (deviceService != null)
            {
                // The client call is synchronous; only the fallback path is awaited.
                result = deviceService.Execute(_getDate);
            }
            else
            {
                result = await RRWebService.RRBaseTask(_getDate);
            }


            // A null result, or a response of another type, gives default(DateTime), which is
            // DateTime.MinValue, and callers can test for that value.
            if (result != null)
            {
                if (result is ResGetServerUtcNow)
                    return ((ResGetServerUtcNow)result).UtcNow;
                else
                {
                    return new DateTime();
                }
            }
            else
            {
                return new DateTime();
            }
        }

    }
}
