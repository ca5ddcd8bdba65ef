namespace DatabaseManager.DB
{
    /// <summary>Nothing calls DBNotificationUpdates through its interface yet.</summary>
    public interface IDBNotificationUpdates : IDBGenerics
    {
    }
}
