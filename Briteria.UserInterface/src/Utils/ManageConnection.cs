/*
 * Finds out which web service is reachable: it checks the local URL first and tries the remote one
 * only when the local check fails.
 */
using System;
using Briteria.UIEntities.Entities;
using System.Threading.Tasks;
using rides.protocol;
using static Briteria.BusinessLogic.RepoManager;
using Briteria.Utils;

namespace Briteria.UserInterface.Utils
{
    public static class ManageConnection
    {
        public async static Task<ResBase> CheckLocalRemoteConnection()
        {
            ResBase replyObject = new ResBase();

            StringRes st = new StringRes();
            bool localweb = await ServiceInfoFromServerRepository.isWebServerAliveTask(RRConfig.LocalWebServiceUrl);
            if (localweb == true)
            {
                st.res = "Local";
                return st;
            }
            else {
                // If neither service answers, res is left unassigned in the returned StringRes, so
                // callers see neither "Local" nor "Remote".
                bool resul = await ServiceInfoFromServerRepository.isWebServerAliveTask(RRConfig.RemoteWebServiceUrl);
                if (resul == true)
                    st.res = "Remote";                
                return st;
            }            
        }
    }
}
