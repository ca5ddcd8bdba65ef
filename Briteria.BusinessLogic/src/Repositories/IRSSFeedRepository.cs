/*
 * Declares a synchronous fetch of RSS feed items for the UI, given a URL and a contraction string.
 */
using Briteria.UIEntities.Entities;
using System.Collections.Generic;

namespace Briteria.BusinessLogic.Repositories
{
    public interface IRSSFeedRepository
    {
        List<RSSFeedItemForUI> GetRSSFeedItems(string url, string contraction);
    }
}
