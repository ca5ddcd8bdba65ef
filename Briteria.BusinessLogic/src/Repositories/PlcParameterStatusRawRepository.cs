namespace Briteria.BusinessLogic.Repositories
{
    using rides.protocol;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class PlcParameterStatusRawRepository : IPlcParameterStatusRawRepository
    {
        /// <summary>
        /// Gets a list from PlcParameterStatusRaw whit the current value of the parameters
        /// </summary>
        /// <param name="parameterStatusId">Parameter Status Id to get current value</param>
        public async Task<List<PlcParameterStatusRaw>>GetActualRidePlcParameterStatusList(List<PlcParameterStatus> parameterStatusId)
        {
            var atualParameterValue = new List<PlcParameterStatusRaw>();
            // Results keep the input order, one entry per parameter; an empty input gives an empty
            // list.
            for (int i = 0; i < parameterStatusId.Count; i++)
            {
                // Asks for only the latest value of each parameter.
                var resp = await RepoRRManager.RRRide.GetLastPlcParameter(parameterStatusId[i].PlcParameterStatusId,1);

                // If any parameter has no value, the whole result is null rather than a partial
                // list.
                if (resp.Count > 0)
                {
                    atualParameterValue.Add(resp[0]);
                }
                else
                    return null;

            }

            return atualParameterValue;
        }
    }
}
