/*
 * Declares server utilities: fetching the server's date and time, cancelling a request, and async
 * or sync liveness checks.
 */
using System;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public interface IServiceInfoFromServerRepository
    {

        Task<DateTime> GetDateTimeFromServer();

        void CancelRequest();

        Task<bool> isWebServerAliveTask(string url = null);
        bool isWebServerAlive();
    }
}
