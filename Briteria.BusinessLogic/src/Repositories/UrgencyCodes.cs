/*
 * Implements IUrgencyCodes by awaiting RepoRRManager.RRUrgencyCode.GetUrgencyCodes and returning
 * its list as is.
 */
using rides.protocol;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public class UrgencyCodes : IUrgencyCodes
    {
        public async Task<List<UrgencyCode>> GetUrgencyCodeList()
        {
            return await RepoRRManager.RRUrgencyCode.GetUrgencyCodes();
        }
    }

}
