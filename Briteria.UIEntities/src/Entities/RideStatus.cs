namespace Briteria.UIEntities.Entities
{
    // Ride status for the UI; same values as Enum.ConstPlcStatus.
    public enum RS
    {
        /// <summary>
        /// StatusUnknown is the only negative value. The numbers must stay equal to those in
        /// Enum.ConstPlcStatus.
        /// </summary>
        StatusUnknown = -1,
        StatusSuspended = 0,
        StatusCommErr = 1,
        StatusTest = 2,
        StatusNormal = 3,
        StatusAlarm = 4,
    }

    // Ride activity status for the UI; same values as Enum.ConstPlcStatusActivity.
    public enum AS
    {
        StatusNormal = 0,
        StatusAlarm = 1,
        StatusActiveRepair = 2,
    }
}
