/*
 * Declares async retrieval of Content lists, keyed either by a ride id or by a category id.
 */
using rides.protocol;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{

    public interface IContentRepository
    {
        Task<List<Content>> GetRideContents(int _RideId);

        Task<List<Content>> GetCategoryContents(int _CategoryId);
    }
}
