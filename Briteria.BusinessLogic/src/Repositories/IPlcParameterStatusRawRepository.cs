/*
 * Declares one async method that takes a list of PlcParameterStatus entries and returns a list of
 * PlcParameterStatusRaw records.
 */
using rides.protocol;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public interface IPlcParameterStatusRawRepository
    {
        Task<List<PlcParameterStatusRaw>> GetActualRidePlcParameterStatusList(List<PlcParameterStatus> parameterStatusId);

    }
}
