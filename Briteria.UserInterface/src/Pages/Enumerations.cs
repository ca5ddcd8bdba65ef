namespace Briteria.UserInterface.Pages
{
    // States and request types named by PlcAlarm
    public static class Enumerations
    {
        public enum ConnectionState
        {
            /// <summary>
            /// Undefined is -1, so Offline is 0 and ActivityNotPending is 5.
            /// </summary>
            Undefined = -1,
            Offline,
            WaitingServer,
            Online,
            NoCommunication,
            ActivityActive,
            ActivityNotPending
        }

        public enum ActivityState
        {
            Undefined = -1
        }

        public enum ActivityRequestType
        {
            PLCAlarm
        }
    }
}
