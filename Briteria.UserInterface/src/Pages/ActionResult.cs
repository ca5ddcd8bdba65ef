namespace Briteria.UserInterface.Pages
{
    // Ride connection results shown by PlcStatus: the RS values RideRepository.GetRideStatusForUI returns
    public enum ActionResult
    {
        /// <summary>
        /// Values must equal the RS codes, so members may be reordered but never renumbered.
        /// </summary>
        Unknown = -1,          // RS.StatusUnknown
        Lost = 1,              // RS.StatusCommErr
        Ok = 3,                // RS.StatusNormal
        Err = 4,               // RS.StatusAlarm
        IncorrectTime = 0,     // RS.StatusSuspended (red stop)
        IncorrectTimeMarquee = 2 // RS.StatusTest (green stop)
    }
}
