/*
 * Converts category data between protocol objects and stored DB_Category rows, and rebuilds a
 * category tree that also holds rides. The list-based insert and delete methods pass rows straight
 * to Database.DB. The older CategoryNode insert flattens a tree and stores each node's parent id
 * in RootCategoryId. GetCategoriesAsync reverses this: rows with a null RootCategoryId become
 * roots, and PopulateNodes hangs child categories, then rides, beneath them.
 */
using Briteria.Storage.Entities;
using Briteria.DBManager.Database;
using Briteria.Common;
using System.Collections.Generic;
using rides.protocol;
using System.Linq;
using System;
using System.Threading.Tasks;

namespace DatabaseManager.DB
{
    public class DBCategory : IDBCategory, IDBGenerics
    {
        /// <summary>
        /// Copies CategoryId, Description and RootCategoryId into new rows and inserts them all in
        /// one InsertAll call.
        /// </summary>
        public void InsertCategories(List<Category> categories)
        {
            List<DB_Category> dbCategories = new List<DB_Category>();
            foreach (Category category in categories)
            {
                DB_Category dbCategory = new DB_Category();
                dbCategory.CategoryId = category.CategoryId;
                dbCategory.Description = category.Description;
                dbCategory.RootCategoryId = category.RootCategoryId;

                dbCategories.Add(dbCategory);
            }
            Database.DB.InsertAll(dbCategories, true);
        }
        public void DeleteCategories(List<int> categoryIds)
        {
            List<DB_Category> dbCategories = new List<DB_Category>();
            foreach (int categoryId in categoryIds)
            {
                // Only CategoryId is set, so the delete relies on the id alone.
                dbCategories.Add(new DB_Category { CategoryId = categoryId });
            }
            Database.DB.DeleteAll(dbCategories);
        }

        #region OLD API
        /// <summary>
        /// Flattens the tree depth first and skips nodes without a CategoryId. It inserts only ids
        /// not already in the table, so rerunning with the same tree adds nothing.
        /// </summary>
        public void InsertCategories(List<CategoryNode> categoryNodes)
        {
            var categories = GetFlatCategoryNodeList(categoryNodes);
            var allCategories = Database.DB.Table<DB_Category>(); 
            foreach (CategoryNode category in categories)
            {
                if (category.CategoryId.HasValue)
                {
                    DB_Category dbCategory = new DB_Category();
                    dbCategory.CategoryId = category.CategoryId.Value;
                    dbCategory.Description = category.Description;

                    if (category.Parent != null)
                    {
                        if (category.Parent.CategoryId.HasValue)
                        {
                            // The direct parent's id is stored, which is what PopulateNodes
                            // matches on. For example, node 7 under node 3 gets RootCategoryId 3,
                            // while a top-level node keeps it unset and reads back as a root.
                            dbCategory.RootCategoryId = category.Parent.CategoryId.Value;
                        }
                    }
                    if (allCategories.FirstOrDefault(c => c.CategoryId == dbCategory.CategoryId) == null)
                    {
                        Database.DB.Insert(dbCategory, true);
                        // Blocks the calling thread for half a second per inserted row, so 20 new
                        // categories take about ten seconds.
                        System.Threading.Thread.Sleep(500);
                    }

                }
            }
        }
        /// <summary>
        /// A positive rootCategoryId matches rows by id and parent id; otherwise rows are matched
        /// by id and current description. For example, (5, 0, "Food", "Meals") renames rows with
        /// CategoryId 5 and Description "Meals". Nothing is written when no row matches.
        /// </summary>
        public async Task UpdateCategoriesAsync(int categoryId,int rootCategoryId, string newName, string oldName)
        {
            List<DB_Category> categories = null;
            if (rootCategoryId > 0)
            {
                categories = await Database.DB.QueryAsync<DB_Category>("SELECT * FROM Category WHERE CategoryId = ? AND RootCategoryId = ?",categoryId, rootCategoryId);
            }
            else
            {
                categories = await Database.DB.QueryAsync<DB_Category>("SELECT * FROM Category WHERE CategoryId = ? AND Description = ?",categoryId, oldName);
            }
            if (categories.Any())
            {
                foreach (var category in categories)
                {
                    category.Description = newName;
                }
                await Database.DB.UpdateAllAsync(categories);
            }
        }

        List<CategoryNode> GetFlatCategoryNodeList(List<CategoryNode> categoryNodes)
        {
            List<CategoryNode> result = new List<CategoryNode>();
            foreach (var node in categoryNodes)
            {
                result.AddRange(GetRecursiveCategoryNodesFromCategoryNode(node,0));
            }
            return result;
        }
        /// <summary>
        /// Returns the node followed by its descendants in pre-order. For A with children B and C,
        /// where B has D, the result is A, B, D, C. A null node yields an empty list.
        /// </summary>
        List<CategoryNode> GetRecursiveCategoryNodesFromCategoryNode(CategoryNode node, int level)
        {
            List<CategoryNode> result = new List<CategoryNode>();
            if (node == null)
            {
                return new List<CategoryNode>();
            }
            result.Add(node);
            if (node.ChildNodes != null)
            {
                level++;
                node.ChildNodes.ForEach(child =>
                {
                    result.AddRange(GetRecursiveCategoryNodesFromCategoryNode(child, level));
                });
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Uses a new connection for the current user rather than Database.DB. An empty table or
        /// any exception, including failure to open the connection, yields DateTime.MinValue, and
        /// the connection is disposed in all cases.
        /// </summary>
        public DateTime GetMaxLastModify()
        {
            SQLite.SQLiteConnection connection = null;
            try
            {
                connection = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId);
                var result = connection.Table<DB_Category>().OrderByDescending(c => c.LastModify).FirstOrDefault();
                return result != null ? result.LastModify : DateTime.MinValue;
            }
            catch (Exception ex)
            {
                return DateTime.MinValue;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Same query on an async connection, with the same DateTime.MinValue fallback.
        /// </summary>
        public async Task<DateTime> GetMaxLastModifyAsync()
        {
            try
            {
                var result = await App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId).Table<DB_Category>().OrderByDescending(c => c.LastModify).FirstOrDefaultAsync();
                return result != null ? result.LastModify : DateTime.MinValue;
            }
            catch (Exception ex)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Both tables are loaded once and the tree is built in memory. Only categories reachable
        /// from a root with a null RootCategoryId appear in the result.
        /// </summary>
        public async Task<List<CategoryNode>> GetCategoriesAsync()
        {
            List<CategoryNode> rootNodeList = new List<CategoryNode>();

            var rides = await Database.DB.TableAsync<DB_Ride>();
            var categories = await Database.DB.TableAsync<DB_Category>();
            var rootCategories = categories.Where(t => t.RootCategoryId == null).ToList();
            foreach (var res in rootCategories)
            {
                CategoryNode node = new CategoryNode();
                node.CategoryId = res.CategoryId;
                node.Description = res.Description;

                PopulateNodes(node, categories, rides);
                rootNodeList.Add(node);
            }

            return rootNodeList;
        }
        /// <summary>
        /// A node's children are every category, then every ride, whose RootCategoryId equals its
        /// CategoryId. Only categories are recursed into, and ride nodes show the ride Name as
        /// Description. ChildNodes stays null when there are no children.
        /// </summary>
        void PopulateNodes(CategoryNode parentNode, List<DB_Category> allCategories, List<DB_Ride> allRides)
        {
            var childrenCategories = allCategories.Where(t => t.RootCategoryId == parentNode.CategoryId).ToList();
            var childrenRides = allRides.Where(t => t.RootCategoryId == parentNode.CategoryId).ToList();
            if (childrenCategories.Count > 0)
            {
                if (parentNode.ChildNodes == null) parentNode.ChildNodes = new List<CategoryNode>();
                foreach (var res in childrenCategories)
                {
                    CategoryNode node = new CategoryNode(parentNode);
                    node.CategoryId = res.CategoryId;
                    node.Description = res.Description;

                    parentNode.ChildNodes.Add(node);
                    PopulateNodes(node, allCategories, allRides);
                }
            }

            if (childrenRides.Count > 0)
            {
                if (parentNode.ChildNodes == null) parentNode.ChildNodes = new List<CategoryNode>();
                foreach (var res in childrenRides)
                {
                    CategoryNode node = new CategoryNode(parentNode);
                    node.RideId = res.RideId;
                    node.Description = res.Name;

                    parentNode.ChildNodes.Add(node);
                }
            }
        }
    }
}
