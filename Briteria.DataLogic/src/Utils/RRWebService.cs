using System;
using System.Threading.Tasks;
using Briteria.WebServiceBKGround;
using rides.protocol;

namespace Briteria.Utils
{
    /// <summary>
    /// Sends one command of the RR objects to the server in use (RRConfig.UsedWebServiceUrl) through DeviceServiceClient.
    /// Returns the reply (a ResException on a server error), or null when the server cannot be reached.
    /// </summary>
    public static class RRWebService
    {
        /// <summary>
        /// Client of the latest request; only that one can be cancelled.
        /// </summary>
        private static DeviceServiceClient _pending;

        public static async Task<ResBase> RRBaseTask(CmdBase cmd)
        {
            DeviceServiceClient client = new DeviceServiceClient();
            // A newer call overwrites this, so earlier requests still in flight can no longer be
            // cancelled.
            _pending = client;
            try
            {
                client.SetUrl(RRConfig.UsedWebServiceUrl);
                return await client.ExecuteAsync(cmd, 0);
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log(cmd.GetType().Name, ex);
                // Every failure, a cancelled request included, is logged and turned into null.
                return null;
            }
            finally
            {
                // Cleared only if no newer request has replaced it, so that newer one stays
                // cancellable.
                if (_pending == client)
                    _pending = null;
                client.Dispose();
            }
        }

        /// <summary>Drops the request in flight (its RRBaseTask returns null).</summary>
        public static void CancelServerRequest()
        {
            // Copied once, so the field can change between the check and Dispose.
            DeviceServiceClient client = _pending;
            if (client != null)
                client.Dispose();
        }
    }
}
