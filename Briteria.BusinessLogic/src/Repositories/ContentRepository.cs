namespace Briteria.BusinessLogic.Repositories
{
    using Briteria.UIEntities.Entities;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class ContentRepository : IContentRepository
    {
        /// <summary>
        /// Gets the ride contents
        /// </summary>
        /// <param name="_RideId">Ride identifier</param>
        public async Task<List<rides.protocol.Content>> GetRideContents(int _RideId)
        {
            // Passes no category, so only the ride identifier selects the contents.
            var contentList = await GetContents(null, _RideId);

            return contentList;
        }

        /// <summary>
        /// Gets the category contents
        /// </summary>
        /// <param name="_CategoryId">Category identifier</param>
        public async Task<List<rides.protocol.Content>> GetCategoryContents(int _CategoryId)
        {
            // Passes no ride, so only the category identifier selects the contents.
            var contentList = await GetContents(_CategoryId, null);

            return contentList;
        }

        /// <summary>
        /// Gets the contents (from Category or Ride)
        /// </summary>
        /// <param name="_CategoryId">Category Id</param>
        /// <param name="_RideId">Ride Id</param>
        private async Task<List<rides.protocol.Content>> GetContents(int? _CategoryId, int? _RideId)
        {
            // Both public callers set exactly one of the two identifiers and leave the other null.
            var categoryRideContent = await RepoRRManager.RRActivity.GetCategoryRideContents(_CategoryId, _RideId);

            return categoryRideContent;
        }
    }
}
