/*
 * Declares async category node lookups: the full list, or a single node by CategoryID.
 */
using rides.protocol;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteria.BusinessLogic.Repositories
{
    public interface ICategoryNodeRepository
    {
        Task<List<CategoryNode>> GetCategoryNodeList();
        Task<CategoryNode> GetCategoryNode(int CategoryID);
    }
}
