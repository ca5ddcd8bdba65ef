namespace DatabaseManager.DB
{
    /// <summary>Marker of the 001 database classes.</summary>
    public interface IDBGenerics
    {
    }
}
