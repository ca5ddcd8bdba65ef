/*
 * Declares a single async method returning a list of CategoryRide entities.
 */
using Briteria.UIEntities.Entities;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{

    public interface ICategoryRepository
    {
        Task<List<CategoryRide>> GetCategoryRideList();

    }

}
