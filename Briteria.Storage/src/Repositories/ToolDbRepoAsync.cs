/*
 * Stores and removes DB_Tool rows built from protocol Tool objects and reports the newest
 * modification among them. Inserts copy each protocol field one-to-one into a new entity and write
 * the whole list in one InsertAll call. Deletes build stub entities that carry only ToolId.
 * GetMaxLastModify mirrors the ride version and returns a (DateTime.MinValue, 0) pair when nothing
 * can be found.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briteria.Logger;
using Briteria.Storage.Entities;

namespace Briteria.Storage.Repositories
{
    public class ToolDbRepoAsync : DbRepoAsync<DB_Tool>
    {
        public ToolDbRepoAsync(SQLite.SQLiteAsyncConnection db) : base(db)
        {
        }

        public Task InsertTools(List<rides.protocol.Tool> tools)
        {
            // A null or empty list completes at once without touching the database.
            if (tools == null || tools.Count == 0)
            {
                return Task.CompletedTask;
            }

            var list = new List<DB_Tool>();
            foreach (var t in tools)
            {
                var tool = new DB_Tool();
                tool.ToolId = t.ToolId;
                tool.Code = t.Code;
                tool.Description = t.Description;
                tool.Note = t.Note;
                tool.InsertDate = t.InsertDate;
                tool.IsSparePart = t.IsSparePart;
                tool.SP_ProductCode = t.SP_ProductCode;
                tool.SP_TimeSupply = t.SP_TimeSupply;
                tool.LastModify = t.LastModify;
                tool.Version = t.Version;
                tool.Um = t.Um;
                list.Add(tool);
            }

            // The whole list goes to the base InsertAll in a single call, with true as its second
            // argument.
            return InsertAll(list, true);            
        }

        public Task DeleteTools(List<int> toolIds)
        {
            if (toolIds == null || toolIds.Count == 0)
            {
                return Task.CompletedTask;
            }

            // Each stub sets only ToolId, which is all the base DeleteAll is given to identify the
            // rows.
            var list = new List<DB_Tool>();
            foreach (var toolId in toolIds)
            {
                var tool = new DB_Tool();
                tool.ToolId = toolId;
                list.Add(tool);
            }
            return DeleteAll(list);
        }

        public async Task<Tuple<DateTime, int>> GetMaxLastModify()
        {
            // An exception or a missing entity both give (DateTime.MinValue, 0). Otherwise the
            // tuple holds that tool's LastModify and ToolId.
            try
            {
                var tool = await GetMaxLastModifyEntity();
                if (tool != null)
                {
                    return new Tuple<DateTime, int>(tool.LastModify, tool.ToolId);
                }

                return new Tuple<DateTime, int>(DateTime.MinValue, 0);
            }
            catch (Exception ex)
            {
                return new Tuple<DateTime, int>(DateTime.MinValue, 0);
            }
        }
    }
}
