namespace Briteria.UserInterface
{
    /// <summary>
    /// Codes that tell returned results and permission callbacks apart, so the values must stay
    /// distinct.
    /// </summary>
    public enum RequestCodes
    {
        Default = 0,
        RequestPermission = 100,
        RequestFile = 7
    }
}
