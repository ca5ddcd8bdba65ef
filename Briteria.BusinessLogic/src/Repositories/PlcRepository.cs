/*
 * Fetches one PLC's information by id through RepoRRManager.RrPlc and returns the result
 * unchanged.
 */
namespace Briteria.BusinessLogic.Repositories
{
    using rides.protocol;
    using System;
    using System.Threading.Tasks;

    public class PlcRepository : IPlcRepository
    {
        public async Task<Plc> GetPLcInfo(int plcId)
        {
            var plcInfo = await RepoRRManager.RrPlc.GetPlcInfo(plcId);
            return plcInfo;
        }
    }
}
