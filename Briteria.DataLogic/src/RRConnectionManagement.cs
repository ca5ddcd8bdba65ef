using System.Threading.Tasks;
using Briteria.Utils;
using Briteria.WebServiceBKGround;

namespace Briteria.DataLogic
{
    public class RRConnectionManagement
    {
        public void CancelServerRequest()
        {
            RRWebService.CancelServerRequest();
        }

        /// <summary>
        /// Blocks the caller until the probe answers. Its client is separate from the one
        /// CancelServerRequest stops.
        /// </summary>
        public bool IsWebServerAlive()
        {
            using (DeviceServiceClient client = new DeviceServiceClient())
            {
                client.SetUrl(RRConfig.UsedWebServiceUrl);
                return client.IsConnectionAlive();
            }
        }

        /// <param name="url">Server to probe; null = the one in use.</param>
        public async Task<bool> IsWebServerAliveTask(string url = null)
        {
            using (DeviceServiceClient client = new DeviceServiceClient())
            {
                // Probes another server without changing UsedWebServiceUrl.
                client.SetUrl(url ?? RRConfig.UsedWebServiceUrl);
                return await client.IsConnectionAliveAsync();
            }
        }
    }
}
