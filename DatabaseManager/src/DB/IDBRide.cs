namespace DatabaseManager.DB
{
    /// <summary>Nothing calls DBRide through its interface yet.</summary>
    public interface IDBRide : IDBGenerics
    {
    }
}
