namespace Briteria.UserInterface.Pages
{
    // Ride connection results shown by PlcStatus
    public enum ActionResult
    {
        Unknown = -1,
        Lost,
        Ok,
        Err,
        IncorrectTime,
        IncorrectTimeMarquee
    }
}
