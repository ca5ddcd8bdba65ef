// Stand-in for the park server (DeviceService.asmx): the park's state in memory, loaded from a seed file,
// and the dispatcher that computes each reply from that state and the command.
using Newtonsoft.Json;
using rides.protocol;
using System;
using System.Collections.Generic;
using System.IO;

namespace Briteria.DeviceService
{
    /// <summary>Server settings of the seed (what a real park server has in its configuration).</summary>
    public class ServerConfig
    {
        public string MinClientVersion { get; set; }
        public int MaxClockSkewSeconds { get; set; } = 300;
        public int SessionMinutes { get; set; } = 480;
        /// <summary>A device that logs in for the first time is registered enabled (else: deviceNotEnabled).</summary>
        public bool AutoRegisterDevices { get; set; }
        public string GcmApplicationId { get; set; }
        public bool CustomStepsEnabled { get; set; }
        public bool SpareParts { get; set; }
        public bool DeviceStatus { get; set; }
        public bool Ldap { get; set; }
        public bool DiskSpaceIsRunningOut { get; set; }
        public int PlcPollingSeconds { get; set; }
        public int MaximumActivityRunningDays { get; set; }
    }

    public class Device
    {
        public string DeviceId { get; set; }
        public bool Enabled { get; set; }
        /// <summary>Users the device is bound to; empty = any user.</summary>
        public List<int> UserIds { get; set; } = new List<int>();
    }

    /// <summary>The seed file's content; each Park.*.cs piece adds the parts of the park it serves.</summary>
    public partial class ParkData
    {
        public ServerConfig Server { get; set; } = new ServerConfig();
        public List<User> Users { get; set; } = new List<User>();
        public List<Device> Devices { get; set; } = new List<Device>();
        public List<Category> Categories { get; set; } = new List<Category>();
        public List<Ride> Rides { get; set; } = new List<Ride>();
    }

    public partial class Park
    {
        class Handler
        {
            public bool Open;
            public Func<CmdBase, Session, ResBase> Run;
        }

        readonly Dictionary<Type, Handler> _handlers = new Dictionary<Type, Handler>();

        public ParkData Data { get; }

        public Park(ParkData data)
        {
            Data = data;
            RegisterSession();
            RegisterSync();
            RegisterMenu();
            RegisterMessages();
            RegisterDiscussion();
            RegisterPlc();
            RegisterActivity();
            RegisterActions();
            RegisterDocuments();
        }

        public static Park Load(string seedPath)
        {
            return new Park(JsonConvert.DeserializeObject<ParkData>(File.ReadAllText(seedPath)));
        }

        /// <summary>Server clock (UTC).</summary>
        public DateTime Now => DateTime.UtcNow;

        /// <summary>Registers the handler of a command; open = served without a session.</summary>
        void On<T>(Func<T, Session, ResBase> run, bool open = false) where T : CmdBase
        {
            _handlers[typeof(T)] = new Handler { Open = open, Run = (c, s) => run((T)c, s) };
        }

        public static ResException Error(ProtocolException.ErrorCodes code)
        {
            return new ResException { _dwec = code };
        }

        public ResBase Execute(CmdBase cmd)
        {
            lock (this)
            {
                if (!_handlers.TryGetValue(cmd.GetType(), out var handler))
                    return Error(ProtocolException.ErrorCodes.commandNotValid);
                Session session = LiveSession(cmd);
                if (session != null)
                    session.ExpiresAt = Now.AddMinutes(Data.Server.SessionMinutes);
                else if (!handler.Open)
                    return Error(ProtocolException.ErrorCodes.expiredSession);
                try
                {
                    return handler.Run(cmd, session);
                }
                catch (ProtocolException ex)
                {
                    return Error(ex.errorCode);
                }
            }
        }
    }
}
