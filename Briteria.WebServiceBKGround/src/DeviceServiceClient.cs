using Briteria.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using rides.protocol;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Briteria.WebServiceBKGround
{
    /// <summary>
    /// Client of the park server (DeviceService.asmx): POSTs one command as JSON, reads back one reply
    /// (the matching Res..., or ResException). Connection failures throw WebException, timeouts TimeoutException.
    /// </summary>
    public class DeviceServiceClient : IDisposable
    {
        // Short wait for the reachability probe, so an absent local server does not hold the Local/Remote choice.
        private const int AliveTimeoutSeconds = 10;

        /// <summary>
        /// Auto writes $type only where the runtime type differs from the declared one. A command
        /// serialized as CmdBase therefore carries its concrete type, and the reply is read back as
        /// its concrete Res type. ReadAhead accepts $type anywhere in the object, not only as the
        /// first property.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            SerializationBinder = new ProtocolBinder()
        };

        // Resolves $type names only to types of the protocol assemblies.
        private sealed class ProtocolBinder : DefaultSerializationBinder
        {
            /// <summary>
            /// Checked twice: the assembly name before anything is resolved, then the resolved
            /// type's real assembly. A name that resolves to a type elsewhere is still refused.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var resName = typeof(ResBase).Assembly.GetName().Name;
                var cmdName = typeof(CmdBase).Assembly.GetName().Name;
                if (assemblyName != resName && assemblyName != cmdName)
                    throw new JsonSerializationException("Type not allowed: " + typeName);
                var type = base.BindToType(assemblyName, typeName);
                if (type.Assembly != typeof(ResBase).Assembly && type.Assembly != typeof(CmdBase).Assembly)
                    throw new JsonSerializationException("Type not allowed: " + typeName);
                return type;
            }
        }

        /// <summary>
        /// There is no client-wide timeout because each call enforces its own through a
        /// CancellationTokenSource. The default 100 s limit would cut a longer server timeout
        /// short, and its cancellation would not pass the filter that maps to TimeoutException.
        /// </summary>
        private readonly HttpClient _http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private volatile string _url;

        public void SetUrl(string url)
        {
            _url = url;
        }

        public ResBase Execute(CmdBase cmd)
        {
            return ExecuteAsync(cmd, 0).GetAwaiter().GetResult();
        }

        /// <param name="timeout">Seconds; 0 = the configured server timeout.</param>
        public async Task<ResBase> ExecuteAsync(CmdBase cmd, int timeout)
        {
            // Zero or a negative value falls back to App.Global.ServerTimeout.
            var seconds = timeout > 0 ? timeout : App.Global.ServerTimeout;
            var body = new StringContent(JsonConvert.SerializeObject(cmd, typeof(CmdBase), JsonSettings), Encoding.UTF8, "application/json");
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(seconds)))
            {
                try
                {
                    // One token covers both sending and reading the body, so the limit applies to
                    // the whole exchange.
                    using (var response = await _http.PostAsync(_url, body, cts.Token).ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode)
                            throw new WebException("Server answered " + (int)response.StatusCode + " " + response.ReasonPhrase, WebExceptionStatus.ProtocolError);
                        var json = await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
                        // An empty or "null" body deserializes to null; IsConnectionAliveAsync
                        // treats that as not alive.
                        return JsonConvert.DeserializeObject<ResBase>(json, JsonSettings);
                    }
                }
                catch (OperationCanceledException ex) when (cts.IsCancellationRequested)
                {
                    throw new TimeoutException(cmd.GetType().Name + ": no answer from " + _url + " within " + seconds + " s", ex);
                }
                catch (HttpRequestException ex)
                {
                    throw new WebException(ex.Message, ex, WebExceptionStatus.ConnectFailure, null);
                }
            }
        }

        public bool IsConnectionAlive()
        {
            return IsConnectionAliveAsync().GetAwaiter().GetResult();
        }

        public async Task<bool> IsConnectionAliveAsync()
        {
            try
            {
                // Any non-null reply counts as alive, a ResException included. Errors other than
                // connection failures and timeouts propagate to the caller.
                return await ExecuteAsync(new CmdIsAlive(), AliveTimeoutSeconds).ConfigureAwait(false) != null;
            }
            catch (Exception ex) when (ex is WebException || ex is TimeoutException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _http.Dispose();
        }
    }
}
