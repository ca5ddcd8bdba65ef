using System.Collections.Generic;
using System.Threading.Tasks;
using Briteria.Common;
using Briteria.Utils;
using rides.protocol;

namespace Briteria.DataLogic
{
    public class RRUrgencyCode
    {
        /// <summary>
        /// Null when the server is unreachable or replies with something else.
        /// </summary>
        public async Task<List<UrgencyCode>> GetUrgencyCodes()
        {
            return (await RRWebService.RRBaseTask(new CmdGetUrgencyCodes { TokenGuid = AppSettings.SessionToken }) as ResGetUrgencyCodes)?.UrgencyCodes;
        }
    }
}
