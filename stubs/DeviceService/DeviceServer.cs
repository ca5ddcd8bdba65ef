// Stand-in for the park server (DeviceService.asmx): HTTP on 127.0.0.1, one POSTed command in, one reply out,
// both as Newtonsoft JSON of the 012 protocol classes; each reply computed by Park from its state.
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using rides.protocol;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Briteria.DeviceService
{
    public class DeviceServer : IDisposable
    {
        public static readonly JsonSerializerSettings Wire = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            ContractResolver = new CodesOnly()
        };

        /// <summary>ResException travels as its code (_dwec), without its Exception object (012 ResException's note).</summary>
        class CodesOnly : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization serialization)
            {
                var p = base.CreateProperty(member, serialization);
                p.Ignored |= typeof(Exception).IsAssignableFrom(p.PropertyType);
                return p;
            }
        }

        readonly HttpListener _listener = new HttpListener();

        public Park Park { get; }
        public int Port { get; }
        /// <summary>The service URL the client is given (…/DeviceService.asmx).</summary>
        public string Url => "http://127.0.0.1:" + Port + "/DeviceService.asmx";

        DeviceServer(int port, Park park)
        {
            Port = port;
            Park = park;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        /// <summary>Starts the server on 127.0.0.1:port (0 = a free port) with the park of seedPath (null = the shipped seed.json).</summary>
        public static DeviceServer Start(int port, string seedPath = null)
        {
            seedPath = seedPath ?? Path.Combine(Path.GetDirectoryName(typeof(DeviceServer).Assembly.Location), "seed.json");
            return new DeviceServer(port > 0 ? port : FreePort(), Park.Load(seedPath));
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            var rq = ctx.Request;
            string reply;
            ctx.Response.StatusCode = 200;
            if (!rq.Url.AbsolutePath.EndsWith("/DeviceService.asmx", StringComparison.OrdinalIgnoreCase))
            {
                ctx.Response.StatusCode = 404;
                reply = "not found";
            }
            else if (rq.HttpMethod != "POST")
                reply = "DeviceService stand-in";
            else
            {
                string body;
                using (var r = new StreamReader(rq.InputStream, Encoding.UTF8))
                    body = r.ReadToEnd();
                reply = Answer(body);
                if (reply == null)
                {
                    ctx.Response.StatusCode = 400;
                    reply = "not a protocol request";
                }
            }
            var bytes = Encoding.UTF8.GetBytes(reply);
            ctx.Response.ContentType = ctx.Response.StatusCode == 200 && rq.HttpMethod == "POST" ? "application/json; charset=utf-8" : "text/plain";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>The JSON reply to a JSON command; null when the body is no JSON.</summary>
        string Answer(string body)
        {
            ResBase res;
            try
            {
                var cmd = JsonConvert.DeserializeObject<CmdBase>(body, Wire);
                if (cmd == null)
                    return null;
                res = Park.Execute(cmd);
            }
            catch (JsonReaderException)
            {
                return null;
            }
            catch (JsonSerializationException)
            {
                // $type names no protocol class
                res = new ResException { _dwec = ProtocolException.ErrorCodes.commandNotValid };
            }
            return JsonConvert.SerializeObject(res, typeof(ResBase), Wire);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
