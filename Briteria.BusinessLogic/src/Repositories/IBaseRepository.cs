using System.Linq;

namespace Briteria.BusinessLogic.Repositories
{
    /// <summary>
    /// Generic contract limited to reference types. EntitySet gives a queryable view of the data,
    /// while Add, Update and Delete report their result as a bool.
    /// </summary>
    public interface IBaseRepository<T> where T : class
    {

        IQueryable<T> EntitySet { get; }
        //
        // Summary:
        //     Will add an Item from the underlying dataset.
        //
        // Parameters:
        //   entity:
        //     Entity to add from the database.
        //
        bool Add(T entity);
        //
        // Summary:
        //     Will update an Item from the underlying dataset.
        //
        // Parameters:
        //   entity:
        //     Entity to update from the database.
        //
        bool Update(T entity);
        //
        // Summary:
        //     Will remove an Item from the underlying dataset.
        //
        // Parameters:
        //   entity:
        //     Entity to remove from the database.
        //
        bool Delete(T entity);

    }
}
