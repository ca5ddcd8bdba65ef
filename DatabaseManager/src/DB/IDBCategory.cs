using System.Collections.Generic;
using System.Threading.Tasks;
using rides.protocol;

namespace DatabaseManager.DB
{
    /// <summary>
    /// Reached through RepoDBManager.DBCategory, one instance shared by all callers.
    /// </summary>
    public interface IDBCategory : IDBGenerics
    {
        Task<List<CategoryNode>> GetCategoriesAsync();
    }
}
