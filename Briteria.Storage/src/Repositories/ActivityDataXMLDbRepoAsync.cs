/*
 * Stores and reads one XML payload per scheduled activity, keyed by ActivityXMLId, through the
 * generic DbRepoAsync base; reads and inserts both look up the row by that same id.
 */
using Briteria.Storage.Entities;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Briteria.Storage.Repositories
{
    public class ActivityDataXMLDbRepoAsync : DbRepoAsync<DB_ActivityXML>
    {
        public ActivityDataXMLDbRepoAsync(SQLiteAsyncConnection db) : base(db)
        {
        }

        public async Task<DB_ActivityXML> GetXMLData(int scheduledactivityId)
        {
            // Returns null when no row has this id.
            var q = await AsQueryable().Where(t => t.ActivityXMLId == scheduledactivityId).FirstOrDefaultAsync();
            return q;
        }

        public async Task InsertXMLData(int scheduledactivityId, string xmlData, string jsonValue) 
        {
            var q = await AsQueryable().Where(t => t.ActivityXMLId == scheduledactivityId).FirstOrDefaultAsync();
            // A row is written only when none exists for the id and the XML is non-empty, so an
            // existing row keeps its first XML and a later call does not replace it.
            if(q is null && !string.IsNullOrEmpty(xmlData))
            {
                DB_ActivityXML activityData = new DB_ActivityXML();
                activityData.ActivityXMLId = scheduledactivityId;
                activityData.XMLfile = xmlData;
                await Insert(activityData);
            }
        }
    }
}
