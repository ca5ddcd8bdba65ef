namespace Briteria.UserInterface.Pages
{
    // States shown by PlcWakeUp (same numbers as the ride status the repository returns, Warning added)
    public enum ConnectionStates_Enum
    {
        /// <summary>
        /// Keep 0 to 4 aligned with the repository ride status numbers.
        /// </summary>
        Off = 0,
        Connecting = 1,
        TestOn = 2,
        Connected = 3,
        Alarm = 4,
        Warning = 5
    }

    public enum ActivityStates_Enum
    {
        /// <summary>
        /// Zero, so an unset value reads as Unknown.
        /// </summary>
        Unknown = 0,
        Run = 1,
        Stop = 2
    }
}
