/*
 * Reads the category tree from the local database and finds a single node in it by category ID.
 * GetCategoryNode flattens the whole tree again on each call, depth first with each parent before
 * its children. It returns the first node whose CategoryId matches, or null when none does.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using rides.protocol;
using DatabaseManager;
using Briteria.RepoDBManager;
using Briteria.Common;

namespace Briteria.BusinessLogic.Repositories
{
    public class CategoryNodeRepository : ICategoryNodeRepository
    {
        public async Task<List<rides.protocol.CategoryNode>> GetCategoryNodeList()
        {
            return await RepoDBManager.RepoDBManager.DBCategory.GetCategoriesAsync();
        }
        public async Task<rides.protocol.CategoryNode> GetCategoryNode(int CategoryRideID)
        {
            List<rides.protocol.CategoryNode> catNodes = await GetOneDCategoryNodeList();
            // A node with a null CategoryId never matches, since a null int? never equals an int.
            return catNodes.Find(node => node.CategoryId == CategoryRideID);
        }
        private async Task<List<rides.protocol.CategoryNode>> GetOneDCategoryNodeList()
        {
            List<rides.protocol.CategoryNode> OneDCategoryNodeList = new List<rides.protocol.CategoryNode>();
            (await GetCategoryNodeList()).ForEach(node => OneDCategoryNodeList.AddRange(GetRecursiveCategoryNodesFromCategoryNode(node, 0)));
            return OneDCategoryNodeList;
        }
        /// <summary>
        /// Pre-order walk that returns the node, then each child's subtree in list order; a null
        /// node contributes an empty list.
        /// </summary>
        private List<rides.protocol.CategoryNode> GetRecursiveCategoryNodesFromCategoryNode(rides.protocol.CategoryNode node, int level)
        {
            List<rides.protocol.CategoryNode> result = new List<rides.protocol.CategoryNode>();
            if (node == null)
                return new List<rides.protocol.CategoryNode>();

            result.Add(node);
            if (node.ChildNodes!=null)
            {
                ++level;
                node.ChildNodes.ForEach(child => result.AddRange(GetRecursiveCategoryNodesFromCategoryNode(child, level)));
            }

            return result;

        }

    }

}
