/*
 * Implements the server-info contract by forwarding each call to static members of RepoRRManager:
 * the UTC date from RRDateTime, and request cancellation and liveness checks from
 * RRConnectionManagement. It keeps no state of its own.
 */
using Briteria.Business.Repositories;
using System;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public class ServiceInfoFromServerRepository : IServiceInfoFromServerRepository
    {
        public async Task<DateTime> GetDateTimeFromServer()
        {
            return await RepoRRManager.RRDateTime.GetUtCdate();
        }
        public void CancelRequest()
        {
            RepoRRManager.RRConnectionManagement.CancelServerRequest();
        }

        public async Task<bool> isWebServerAliveTask(string url = null)
        {
            // A null or empty url falls back to the parameterless check; any other string is
            // passed through unchanged.
            if (String.IsNullOrEmpty(url))
                return await RepoRRManager.RRConnectionManagement.IsWebServerAliveTask();
            else
                return await RepoRRManager.RRConnectionManagement.IsWebServerAliveTask(url);
        }

        public bool isWebServerAlive()
        {
            return RepoRRManager.RRConnectionManagement.IsWebServerAlive();
        }

    }

}
