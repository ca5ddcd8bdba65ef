/*
 * Fetches a Plc record by id through RRWebService.RRBaseTask, using the current session token.
 */
using System;
using System.Threading.Tasks;
using rides.protocol;
using Briteria.Common;
using Briteria.Utils;

namespace Briteria.DataLogic
{
    public class RRPlc : IPlc
    {
        /// <summary>
        /// Returns re.Plc only for a ResGetPlcInfo response. A ResException or any other response
        /// gives null.
        /// </summary>
        public async Task<Plc> GetPlcInfo(int _plcId)
        {
            CmdGetPlcInfo cmd = new CmdGetPlcInfo { TokenGuid = AppSettings.SessionToken, PlcId = _plcId };
            ResBase res = await RRWebService.RRBaseTask(cmd);
            switch (res)
            {
                case ResException _:
                    break;
                case ResGetPlcInfo re:
                    return re.Plc;
            }
            return null;
        }
    }
}
