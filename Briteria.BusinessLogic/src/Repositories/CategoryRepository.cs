/*
 * Turns the local category tree into a flat list of CategoryRide rows for display. Each row
 * carries its ID, its type and a description indented by its depth. Rows come out depth first,
 * each parent before its children.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Generic;
using DatabaseManager;
using Briteria.RepoDBManager;
using Briteria.Common;
using Briteria.UIEntities.Entities;

namespace Briteria.BusinessLogic.Repositories
{
	public class CategoryRepository : ICategoryRepository
	{
        public async Task<List<CategoryRide>> GetCategoryRideList()
		{           
            List<rides.protocol.CategoryNode> catNodes = await RepoDBManager.RepoDBManager.DBCategory.GetCategoriesAsync();
			List<CategoryRide> categoryDescriptions = new List<CategoryRide>();
			// A null tree from the database gives null instead of an empty list, so callers see
			// two different results for no data.
			if (catNodes != null) 
			{
				catNodes.ForEach (node => categoryDescriptions.AddRange (GetRecursiveCategoryRideStructFromCategoryNode (node,0)));	
				return categoryDescriptions;
			}
			else 
			{				
				return null;
			}
		}
		private List<CategoryRide> GetRecursiveCategoryRideStructFromCategoryNode(rides.protocol.CategoryNode node, int level)
		{
			List<CategoryRide> result = new List<CategoryRide>();
			if (node == null)
				return new List<CategoryRide>();

			int id;
			CategoryRide categoryDescription = new CategoryRide ();
			StringBuilder indentedDesc = new StringBuilder ();
            // Three spaces per level: a root node (level 0) gets none, its child three spaces and
            // a grandchild six.
            for (int i = 0; i<level; i++)
                indentedDesc.Append("   ");
			// A node with a CategoryId becomes a category row. Any other node is treated as a
			// ride, and the cast throws InvalidOperationException if its RideId is null as well.
			if (node.CategoryId.HasValue) {
				id = (int)node.CategoryId;
				categoryDescription.Type = CategoryRide.CategoryType.Category;
			}
			else 
            {				
				id = (int)node.RideId;
				categoryDescription.Type = CategoryRide.CategoryType.Ride;
			}

			categoryDescription.CategoryRideID = id;
			categoryDescription.CategoryRideDescription = node.Description;
            categoryDescription.CategoryRideIndentedDescription = indentedDesc.Append(node.Description).ToString();
			result.Add(categoryDescription);
			if (node.ChildNodes!=null)
			{
				// Incremented once before the loop, so all children share one level, one deeper
				// than this node.
				++level;
                node.ChildNodes.ForEach(child => result.AddRange(GetRecursiveCategoryRideStructFromCategoryNode(child, level)));
			}

			return result;

		}
	}
}
