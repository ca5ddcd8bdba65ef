/*
 * Serializable command and response pairs for update requests over several entity lists. Each Cmd
 * type extends CmdUpdateBase, which carries the timestamp, id, item limit and include flags. Each
 * Res type extends ResUpdateBase, which adds the Deleted and Unauthorized id lists and a
 * ToBeContinued flag beside the type's own entity list. ResUpdateActivities is shared by the
 * pending and history responses, whose copy constructors rewrap an existing result.
 * ResUpdateActivity breaks the pattern by deriving straight from ResBase.
 */
using System;
using System.Collections.Generic;

namespace rides.protocol.Commands
{
    /// <summary>
    /// Gets a list of data objects whose there LastModify is equal or greater then
    /// the one supplied.
    /// </summary>
    [Serializable]
    public class CmdUpdateBase: CmdBase
    {
        /// <summary>
        /// Nullable, so a request can send no timestamp at all, which no DateTime value could
        /// express.
        /// </summary>
        public DateTime? MaxLocalLastModify { get; set; }
        public int MaxIdOfMaxLastModify { get; set; }
        public int MaxItems { get; set; }
        public bool IncludeDeleted { get; set; }
        public bool IncludeUnauthorized { get; set; }
    }

    /// <summary>
    /// Gets a list of Ids whose they have no more access.
    /// If any of those are assigned to any activities which are not proceed, they will be proceed
    /// with denial of access. For this reason, they can be still consumed for those activities only.
    /// At later events, the user will no more have access to those categories and will not be given,
    /// any more, any map related.
    /// </summary>
    [Serializable]
    public class ResUpdateBase: ResBase 
    {
        /// <summary>
        /// Starting both lists empty means a response that never touches them holds empty lists
        /// rather than null, and every derived constructor runs this first.
        /// </summary>
        public ResUpdateBase()
        {
            Deleted = new List<int>();
            Unauthorized = new List<int>();
        }

        public List<int> Deleted { get; set; }
        public List<int> Unauthorized { get; set; }
        public bool ToBeContinued { get; set; }
    }

    [Serializable]
    public class CmdUpdateUrgencyCodes: CmdUpdateBase { }

    [Serializable]
    public class ResUpdateUrgencyCodes: ResUpdateBase 
    { 
        public List<UrgencyCode> UrgencyCodes { get; set; }
    }

    [Serializable]
    public class CmdUpdateCategories: CmdUpdateBase { }

    [Serializable]
    public class ResUpdateCategories: ResUpdateBase 
    { 
        public List<Category> Categories { get; set; }
    }

    [Serializable]
    public class CmdUpdateRides: CmdUpdateBase { }

    [Serializable]
    public class ResUpdateRides: ResUpdateBase 
    { 
        public List<Ride> Rides { get; set; }
    }

    [Serializable]
    public class CmdUpdateSpareParts : CmdUpdateBase 
    {
        /// <summary>
        /// Only this command and CmdUpdateWarehouses add nullable ids beyond the base fields, and
        /// both of them carry a LastToolId.
        /// </summary>
        public int? LastSparePartId { get; set;  }
        public int? LastToolId { get; set; }
    }

    [Serializable]
    public class ResUpdateSpareParts: ResUpdateBase 
    { 
        public List<SparePart> SpareParts { get; set; }
    }

    [Serializable]
    public class CmdUpdateWarehouses : CmdUpdateBase 
    {
        public int? LastWarehouseId { get; set; }
        public int? LastToolId { get; set; }
    }

    [Serializable]
    public class ResUpdateWarehouses : ResUpdateBase
    {
        public List<Warehouse> Warehouses { get; set; }
    }

    [Serializable]
    public class CmdUpdateTools: CmdUpdateBase { }

    [Serializable]
    public class ResUpdateTools: ResUpdateBase 
    { 
        public List<Tool> Tools { get; set; }
    }

    [Serializable]
    public class CmdUpdateUsers: CmdUpdateBase { }

    [Serializable]
    public class ResUpdateUsers: ResUpdateBase 
    { 
        public List<User> Users { get; set; }
    }

    [Serializable]
    public class CmdUpdateAttachments: CmdUpdateBase { }

    [Serializable]
    public class ResUpdateAttachments: ResUpdateBase 
    { 
        public List<Attachment> Attachments { get; set; }
    }

    [Serializable]
    public class ResUpdateActivities : ResUpdateBase
    {
        public List<ScheduledActivity> Activities { get; set; }
    }

    /// <summary>
    /// Adds its own id list of unaccessible activities on top of the inherited Deleted and
    /// Unauthorized lists.
    /// </summary>
    [Serializable]
    public class ResUnaccessibleActivity : ResUpdateBase
    {
        public List<int> UnaccessibleActivities { get; set; }
    }

    /// <summary>
    /// Adds a nullable execution date range and a mode flag with an id list;
    /// NextScheduledActivities stays null unless the sender sets it.
    /// </summary>
    [Serializable]
    public class CmdUpdatePendingActivities : CmdUpdateBase
    {
        public DateTime? MinExecutionDate { get; set; }
        public DateTime? MaxExecutionDate { get; set; }
        public bool NextScheduledMode { get; set; }
        public List<int> NextScheduledActivities { get; set; }
    }

    [Serializable]
    public class ResUpdatePendingActivities : ResUpdateActivities
    {
        /// <summary>
        /// Leaves Activities null, while Deleted and Unauthorized are the empty lists the base
        /// constructor created.
        /// </summary>
        public ResUpdatePendingActivities()
        {
        }

        /// <summary>
        /// Copies all four fields by reference, so the new response shares the same list instances:
        /// adding to Deleted on either object shows in both. The empty lists the base constructor
        /// made are discarded.
        /// </summary>
        public ResUpdatePendingActivities(ResUpdateActivities resUpdateActivities)
        {
            Activities = resUpdateActivities.Activities;
            Deleted = resUpdateActivities.Deleted;
            Unauthorized = resUpdateActivities.Unauthorized;
            ToBeContinued = resUpdateActivities.ToBeContinued;
        }
    }

    [Serializable]
    public class CmdUpdateActivity : CmdUpdateBase 
    {
        public int ScheduledActivityId { get; set; }
    }

    /// <summary>
    /// Derives from ResBase, not ResUpdateBase, so a single-activity reply has no Deleted,
    /// Unauthorized or ToBeContinued fields, even though its command extends CmdUpdateBase.
    /// </summary>
    [Serializable]
    public class ResUpdateActivity : ResBase 
    { 
        public ScheduledActivity ScheduledActivity { get; set; }
    }

    [Serializable]
    public class CmdUpdateHistoryActivities : CmdUpdateBase
    {
    }

    [Serializable]
    public class ResUpdateHistoryActivities : ResUpdateActivities
    {
        public ResUpdateHistoryActivities()
        {
        }

        /// <summary>
        /// Makes the same reference copy as ResUpdatePendingActivities, so a null argument throws
        /// NullReferenceException on the first read.
        /// </summary>
        public ResUpdateHistoryActivities(ResUpdateActivities resUpdateActivities)
        {
            Activities = resUpdateActivities.Activities;
            Deleted = resUpdateActivities.Deleted;
            Unauthorized = resUpdateActivities.Unauthorized;
            ToBeContinued = resUpdateActivities.ToBeContinued;
        }
    }
}
