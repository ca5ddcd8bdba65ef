using Briteria.Common.Exceptions;
using Briteria.WebServiceBKGround;
using rides.protocol;
using System;
using System.Threading.Tasks;
using Briteria.Common;

namespace Briteria.DataLogic
{
    public class RRUTCdate : IUtCdate
    {
        public async Task<DateTime> GetUtCdate(Briteria.WebServiceBKGround.DeviceServiceClientBKG1 deviceService = null)
        {
            CmdGetServerUtcNow _getDate = new CmdGetServerUtcNow();
            _getDate.TokenGuid = AppSettings.SessionToken;
            ResBase result;
            if (deviceService != null)
            {
                result = deviceService.execute(_getDate);
            }
            else
            {
                result = await RRWebService.RRBaseTask(_getDate);
            }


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
