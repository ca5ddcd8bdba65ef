using System.Collections.Generic;
using System.Threading.Tasks;
using Briteria.Common;
using Briteria.Utils;
using rides.protocol;

namespace Briteria.DataLogic
{
    public class RRSpareParts
    {
        /// <summary>
        /// Spare parts come back as Tool entries, or null when no usable reply arrives.
        /// </summary>
        public async Task<List<Tool>> GetRideSpareParts(int rideId)
        {
            return (await RRWebService.RRBaseTask(new CmdGetRideSpareParts { TokenGuid = AppSettings.SessionToken, RideId = rideId }) as ResGetRideSpareParts)?.SpareParts;
        }
    }
}
