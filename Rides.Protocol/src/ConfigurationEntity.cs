/*
 * Defines serializable transfer types for activity data, participations, tickets, spare parts,
 * discussions, messages, warehouses, PLC configuration and a category tree. Most are plain
 * property bags. The two with logic are Discussion.LastUpdate, which derives the newest message
 * time, and CategoryNode.Level, which counts ancestors along the Parent chain. Several types pair
 * a server id with a local id, a nullable LocalToken and a Version/LastModify pair. The
 * constructors of Ticket, SparePart, SparePartLite, ActivityPartecipation, Discussion and Message
 * create their child lists, so new instances start with empty rather than null collections. Two
 * types are marked Obsolete, so using them raises a compiler warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace rides.protocol
{
    /// <summary>
    /// A value is spread across typed nullable slots: ValueInt32, ValueFloat, ValueString,
    /// ValueBool and ValueDateTime. Nothing here stops more than one slot from being set, so a
    /// reader picks the slot it expects. For example, a record with ValueInt32 42 and the rest null
    /// yields 42 only from ValueInt32.
    /// </summary>
    [Serializable]
    public class ActivityData
    {
        public int ActivityDataAndroidId { get; set; }                  // Attribute
        public string StepName { get; set; }                            // Attribute
        public int StepIndex { get; set; }                              // Attribute
        public string FieldName { get; set; }                           // Attribute
        /// <summary>
        /// StepTaskExecUtcDate is non-nullable, so an unset record reads DateTime.MinValue, unlike
        /// the nullable ValueDateTime.
        /// </summary>
        public DateTime StepTaskExecUtcDate { get; set; }               // Attribute
        public int? ValueInt32 { get; set; }                            // Attribute
        public double? ValueFloat { get; set; }                         // Attribute
        public string ValueString { get; set; }                         // Attribute
        public bool? ValueBool { get; set; }                            // Attribute
        public DateTime? ValueDateTime { get; set; }                    // Attribute
        public string ValueReferenceTable { get; set; }                 // Attribute
        /// <summary>
        /// IsMultiValue is stored as given, and each instance of this type still holds only one set
        /// of Value* slots.
        /// </summary>
        public bool IsMultiValue { get; set; }                          // Attribute
        public int? AttachmentId { get; set; }                          // Attribute
        /// <summary>
        /// Version and LastModify are both non-nullable here, whereas ActivityPartecipationUsage
        /// and ActivityPartecipation keep LastModify as DateTime?.
        /// </summary>
        public int Version { get; set; }                                // Attribute
        public DateTime LastModify { get; set; }                        // Attribute
    }

    [Serializable]
    public class ActivityPartecipationUsage
    {
        /// <summary>
        /// A usage row ties one ToolId to a participation through ActivityPartecipationId, with
        /// LocalActivityPartecipationId as a separate nullable link. UsedQty is a double, so
        /// fractional amounts such as 0.5 are kept. WarehouseId is nullable, so a usage can name no
        /// warehouse.
        /// </summary>
        public int ActivityPartecipationUsageId { get; set; }       // Attribute
        public int ActivityPartecipationId { get; set; }            // Attribute
        public int ToolId { get; set; }                             // Attribute
        public double UsedQty { get; set; }                         // Attribute
        public int? WarehouseId { get; set; }                       // Attribute

        public int Version { get; set; }                            // Attribute
        public DateTime? LastModify { get; set; }                   // Attribute

        public int? LocalActivityPartecipationId { get; set; }      // Attribute
        public int? LocalActivityPartecipationUsageId { get; set; } // Attribute
        public Guid? LocalToken { get; set; }                       // Attribute
        /// <summary>
        /// ResolvedByAdmin also appears on ActivityPartecipationStep with the same type and the
        /// same default of false.
        /// </summary>
        public bool ResolvedByAdmin { get; set; }                   // Attribute
    }

    [Serializable]
    public class EntityFilterCode
    {
        /// <summary>
        /// EntityType is a plain int rather than an enum, so any integer is accepted. Nfc and
        /// QrCode are independent strings, and either one can be null.
        /// </summary>
        public int EntityId { get; set; }                       // Attribute
        public int EntityType { get; set; }                     // Attribute
        public string Description { get; set; }                 // Attribute
        public string Nfc { get; set; }                         // Attribute
        public string QrCode { get; set; }                      // Attribute
        public DateTime LastModify { get; set; }                // Attribute
    }

    [Serializable]
    public class ActivityQueryLinkedTo
    {
        /// <summary>
        /// Query, Columns and OutputFormat are held as raw strings, with no parsing or checking in
        /// this type.
        /// </summary>
        public int ActivityQueryLinkedToId { get; set; }        // Attribute
        public string QueryReference { get; set; }              // Attribute
        public string Query { get; set; }                       // Attribute
        public string Columns { get; set; }                     // Attribute
        public string OutputFormat { get; set; }                // Attribute
    }

    /// <summary>
    /// Carries the same step and field names and the same Value* slots as ActivityData. It drops
    /// ActivityData's id, reference table, multi-value flag, attachment id and version, and it
    /// keeps LastModify nullable.
    /// </summary>
    [Serializable]
    public class ActivityDataScript
    {
        public string StepName { get; set; }            // Attribute
        public int StepIndex { get; set; }              // Attribute
        public string FieldName { get; set; }           // Attribute
        public int? ValueInt32 { get; set; }            // Attribute
        public double? ValueFloat { get; set; }         // Attribute
        public string ValueString { get; set; }         // Attribute
        public bool? ValueBool { get; set; }            // Attribute
        public DateTime? ValueDateTime { get; set; }    // Attribute
        public DateTime? LastModify { get; set; }       // Attribute
    }

    [Serializable]
    public class TicketStep
    {
        /// <summary>
        /// Mirrors ActivityStep's id, descriptions, picture flag, index, local id and token, and
        /// adds Dirty. Unlike ActivityStep, it has no measure or attachment slots.
        /// </summary>
        public int TicketStepId { get; set; }               // Attribute
        public string ShortDescr { get; set; }              // Attribute
        public string LongDescr { get; set; }               // Attribute
        public bool PictureRequired { get; set; }           // Attribute
        public int Index { get; set; }                      // Attribute
        public int LocalTicketStepId { get; set; }          // Attribute
        public Guid? LocalToken { get; set; }               // Attribute
        public bool Dirty { get; set; }                     // Attribute           
    }

    [Serializable]
    public class ActivitySuggestedTool
    {
        /// <summary>
        /// QtyToUse is a double, matching UsedQty on ActivityPartecipationUsage and SuggestedQty on
        /// ToolUsage.
        /// </summary>
        public int ToolId { get; set; }
        public double QtyToUse { get; set; }
    }

    [Serializable]
    public class ActivityCreated
    {
        /// <summary>
        /// ActivitySteps is not created by any constructor, so it is null until assigned. RideId
        /// and CategoryId are nullable, while ActivityTypeId and UrgencyCodeId read 0 when unset.
        /// </summary>
        public Guid? LocalToken { get; set; }

        public int ActivityId { get; set; }

        public int? RideId { get; set; }

        public int? CategoryId { get; set; }

        public int ActivityTypeId { get; set; }

        public int UrgencyCodeId { get; set; }

        public string ActivityShortDescr { get; set; }

        public string ActivityLongDescr { get; set; }

        public List<ActivityStep> ActivitySteps { get; set; }

        /// <summary>
        /// This Ticket member is a bool flag and holds no reference to a Ticket object.
        /// </summary>
        public bool Ticket { get; set; }

        public DateTime ExecutionDate { get; set; }
    }

    [Serializable]
    public class SchedActAfterCommitInfo
    {
        /// <summary>
        /// The two dictionaries are both keyed by int step ids, one mapping to a version and the
        /// other to a last-modify time. Nothing ties their key sets together, so an id may appear
        /// in one and not in the other.
        /// </summary>
        public int SchedActVersion { get; set; }

        public DateTime SchedActLastModify { get; set; }

        public int ActPartVersion { get; set; }

        public DateTime ActPartLastModify { get; set; }

        public Dictionary<int, int> StepStateVersionByStepId { get; set; }

        public Dictionary<int, DateTime> StepStateLastModifyByStepId { get; set; }

        /// <summary>
        /// ActFinalState is non-nullable, so an unset instance carries default(ActivityState).
        /// </summary>
        public ActivityState ActFinalState { get; set; }

        public DateTime ActFinalStateDate { get; set; }
    }

    [Serializable]
    public class ScheduledActivityCommit
    {
        /// <summary>
        /// The constructor only calls object's base constructor, and the type declares no members
        /// of its own.
        /// </summary>
        public ScheduledActivityCommit()
            : base() { }
    }

    [Serializable]
    public class CustomFinalStepState
    {
        /// <summary>
        /// State is a plain int and Color is a string, so neither is checked against a set of
        /// allowed values here.
        /// </summary>
        public int CustomFinalStepStateId { get; set; }

        public string Description { get; set; }

        public string Color { get; set; }

        public int State { get; set; }

        public int Index { get; set; }

        public bool RemarkIsMandatory { get; set; }
    }

    /// <summary>
    /// StepIndex and IsFixedIndex are independent properties, and this type enforces no ordering
    /// among steps.
    /// </summary>
    [Serializable]
    public class CustomStep
    {
        public string StepName { get; set; }                // Attribute
        public int StepIndex { get; set; }                  // Attribute
        public bool Critical { get; set; }                  // Attribute
        public bool PicRequired { get; set; }               // Attribute
        public string StepTitle { get; set; }               // Attribute
        public Guid Guid { get; set; }                      // Attribute
        public bool IsFixedIndex { get; set; }              // Attribute
    }

    [Serializable]
    public class Ticket
    {
        /// <summary>
        /// Starting TicketSteps as an empty list lets callers add steps straight away. A later
        /// assignment to the property can still replace the list, including with null.
        /// </summary>
        public Ticket()
        {
            TicketSteps = new List<TicketStep>();
        }

        public int TicketId { get; set; }                       // Attribute
        public string ShortDescr { get; set; }                  // Attribute
        public string LongDescr { get; set; }                   // Attribute
        public string Notes { get; set; }                       // Attribute
        public DateTime CreationUtcDate { get; set; }           // Attribute
        public int UrgencyCodeId { get; set; }                  // Attribute
        /// <summary>
        /// ActivityCreatorUserId is a plain int, while RideId and CategoryId are nullable, so a
        /// ticket may have neither a ride nor a category.
        /// </summary>
        public int ActivityCreatorUserId { get; set; }          // Attribute
        public int? RideId { get; set; }                        // Attribute
        public int? CategoryId { get; set; }                    // Attribute
        public int ActivityTypeId { get; set; }                 // Attribute
        
        public int? LocalTicketId { get; set; }                 // Attribute
        public Guid? LocalToken { get; set; }                   // Attribute

        public int Version { get; set; }                        // Attribute
        public DateTime LastModify { get; set; }                // Attribute
        public List<TicketStep> TicketSteps { get; set; }       // Collection (Ticket indexer: TicketStepId, ParentId=TicketId, AttributeName={value list})
    }

    [Serializable]
    public class SparePartTool
    {
        public int ToolId { get; set; }                         // Attribute
        /// <summary>
        /// SP_NumInTab is a string, with the same name as the field on SparePartsTable.
        /// </summary>
        public string SP_NumInTab { get; set; }                 // Attribute
    }

    [Serializable]
    public class SparePart
    {
        /// <summary>
        /// Creating Tools here means a new SparePart has an empty list rather than null.
        /// </summary>
        public SparePart()
        {
            Tools = new List<SparePartTool>();
        }

        /// <summary>
        /// SP_TabRef here, together with each tool's SP_NumInTab, uses the same names as the
        /// SP_TabRef and SP_NumInTab pair on SparePartsTable.
        /// </summary>
        public int SparePartId { get; set; }                    // Attribute
        public int FileDataId { get; set; }                     // Attribute
        public List<SparePartTool> Tools { get; set; }          // Collection (SparePart indexer: ToolId, ParentId=SparePartId)
        public string SP_TabRef { get; set; }                   // Attribute
        public DateTime LastModify { get; set; }                // Attribute
        public int Version { get; set; }                        // Attribute
    }

    /// <summary>
    /// Keeps only SparePartId and Tools from SparePart and omits the file data, table reference and
    /// version fields. Its constructor likewise starts Tools empty.
    /// </summary>
    [Serializable]
    public class SparePartLite
    {
        public SparePartLite()
        {
            Tools = new List<SparePartTool>();
        }

        public int SparePartId { get; set; }                    // Attribute
        public List<SparePartTool> Tools { get; set; }          // Collection (SparePart indexer: ToolId, ParentId=SparePartId)
    }

    [Serializable]
    public class ActivityPartecipation
    {
        /// <summary>
        /// Starting ActivityPartecipationUsages as an empty list lets usages be added without a
        /// null check. User and ScheduledActivity are not created and stay null.
        /// </summary>
        public ActivityPartecipation()
        {
            ActivityPartecipationUsages = new List<ActivityPartecipationUsage>();
        }

        public int ActivityPartecipationId { get; set; }                        // Attribute
        public int ScheduledActivityId { get; set; }                            // Attribute
        public int UserId { get; set; }                                         // Attribute      


        public int Version { get; set; }                                        // Attribute
        public DateTime? LastModify { get; set; }                               // Attribute      

        public string Note { get; set; }                                        // Attribute
        /// <summary>
        /// Hour, Minute, TravelGoingHour, TravelReturnHour, HourExtra and Km are nullable ints with
        /// no range checks, so a Minute of 75 would be stored as is.
        /// </summary>
        public int? Hour { get; set; }                                          // Attribute
        public int? Minute { get; set; }                                        // Attribute
        /// <summary>
        /// Date is non-nullable, unlike LastModify, so an unset participation reads
        /// DateTime.MinValue here.
        /// </summary>
        public DateTime Date { get; set; }                                      // Attribute
        public int? TravelGoingHour { get; set; }                               // Attribute
        public int? TravelReturnHour { get; set; }                              // Attribute
        public int? HourExtra { get; set; }                                     // Attribute        
        public string Receipt { get; set; }                                     // Attribute
        public int? Km { get; set; }                                            // Attribute
        public string Vehicle { get; set; }                                     // Attribute

        // Recupero utente associato alla partecipazione
        public User User { get; set; }                                          // Collection (Parent: User)
        // Recupero impegno associato alla partecipazione
        public ScheduledActivity ScheduledActivity { get; set; }                // Collection (Parent: ScheduledActivity)
        // Recupero utilizzo utensili/ricambi associati alla partecipazione
        public List<ActivityPartecipationUsage> ActivityPartecipationUsages { get; set; }   // Collection (ActPartUsage indexer: ActivityPartecipationUsageId, ParentId=AcivityPartecipationId)
    }

    [Serializable]
    public class ActivityPartecipationStep
    {
        /// <summary>
        /// Links a participation, a step and a user by three plain ints. State is a StepCheckState
        /// value, and ValoreMisurato is a nullable double that stays null when nothing is stored.
        /// </summary>
        public int ActivityPartecipationId { get; set; }    // Attribute
        public int ActivityStepId { get; set; }             // Attribute
        public int UserId { get; set; }                     // Attribute          

        public int Version { get; set; }                    // Attribute
        public DateTime? LastModify { get; set; }           // Attribute          

        public string Note { get; set; }                    // Attribute             
        public DateTime CheckedUtcDate { get; set; }        // Attribute

        public StepCheckState State { get; set; }           // Attribute
        public Guid? LocalToken { get; set; }               // Attribute
        public bool ResolvedByAdmin { get; set; }           // Attribute

        public double? ValoreMisurato { get; set; }         // Attribute
    }

    [Serializable]
    [Obsolete]
    public class CheckedStep
    {
        /// <summary>
        /// GpsLatitude and GpsLongitude are kept as strings. StepChecked is a nullable bool, so it
        /// has three states: true, false and null.
        /// </summary>
        public int StepId { get; set; }                 // (ActivityStepId)
        public bool? StepChecked { get; set; }          // (State)
        public string Note { get; set; }
        public DateTime CheckedUtcDate { get; set; }
        public string GpsLatitude { get; set; }
        public string GpsLongitude { get; set; }
    }

    [Serializable]
    public class Discussion
    {
        /// <summary>
        /// Messages starts empty, so LastUpdate returns null for a new discussion. Groups,
        /// DiscussionCreator and Category are not created and stay null.
        /// </summary>
        public Discussion()
        {
            Messages = new List<Message>();
        }
        public int DiscussionId { get; set; }
        public string DiscussionObject { get; set; }
        public DateTime StartDate { get; set; }
        public DiscussionType DiscussionType { get; set; }

        public virtual List<Message> Messages { get; set; }
        public virtual List<Group> Groups { get; set; }
        public virtual User DiscussionCreator { get; set; }
        public virtual Category Category { get; set; }

        // Usata da client per filtrare sezioni !!!!
        public DateTime? LastUpdate
        {
            get
            {
                // Orders messages by SendDate, newest first, and takes the first send time. For
                // messages sent at 09:00 and 14:30 it returns 14:30, and with no messages the
                // Count check returns null. It has no setter and is recomputed on every read.
                if (Messages.Count > 0)
                    return Messages.OrderByDescending(t => t.SendDate).Select(t => t.SendDate).FirstOrDefault();
                else return null;
            }
        }

        // Dato non popolato dal server
        public virtual Ride Ride { get; set; }

        /// <summary>
        /// This is a stored flag and is not derived from the Read values of the messages.
        /// </summary>
        public bool AreThereAnyMessageNotRead { get; set; }

    }

    [Serializable]
    public class ToolUsage
    {
        /// <summary>
        /// IsSuggested and IsUsed are separate from the quantities, and this type does not keep
        /// them consistent. For example, a tool can be flagged as used with UsedQty 0.
        /// </summary>
        public int ToolId { get; set; }
        public bool IsSuggested { get; set; }
        public bool IsUsed { get; set; }
        public double SuggestedQty { get; set; }
        public double UsedQty { get; set; }
    }

    [Serializable]
    public class Warehouse
    {
        /// <summary>
        /// WarehouseStock is not created by a constructor, so it is null until set. Each stock row
        /// also repeats its own WarehouseId.
        /// </summary>
        public int WarehouseId { get; set; }                    // Attribute
        public string Description { get; set; }                 // Attribute
        public bool IsDefault { get; set; }                     // Attribute
        public DateTime LastModify { get; set; }                // Attribute
        public List<WarehouseStock> WarehouseStock { get; set; }    // Collection (Warehouse indexer: WarehouseId)
    }

    [Serializable]
    public class WarehouseStock
    {
        public int WarehouseId { get; set; }                    // Attribute
        public int ToolId { get; set; }                         // Attribute
        /// <summary>
        /// Quantity is a double, so stock can hold fractional amounts.
        /// </summary>
        public double Quantity { get; set; }                    // Attribute
    }

    [Serializable]
    public class Message
    {
        /// <summary>
        /// Receivers starts empty, so recipients can be added straight away. Discussion and Sender
        /// stay null until assigned.
        /// </summary>
        public Message()
        {
            Receivers = new List<User>();
        }
        public int MessageId { get; set; }
        public string Text { get; set; }
        public DateTime SendDate { get; set; }

        /// <summary>
        /// Message.Discussion and Discussion.Messages point at each other, so a filled graph can
        /// loop from a discussion to its messages and back.
        /// </summary>
        public virtual Discussion Discussion { get; set; }
        public virtual List<User> Receivers { get; set; }
        public virtual User Sender { get; set; }

        // Popolata solo quando si richiedono le informazioni di un messaggio
        /// <summary>
        /// Indica se il messaggio per l'utente loggato (che ne ha richiesto i dettagli) e' stato letto. Se null non popolo.
        /// </summary>
        public bool? Read { get; set; }
    }

    [Serializable]
    public class ParameterType
    {
        public ParameterType()
        {
        }

        public int ParameterTypeId { get; set; }        // Attribute
        /// <summary>
        /// NumberOfBit is an int and DataType is a string, and neither is range- or format-checked
        /// here.
        /// </summary>
        public int NumberOfBit { get; set; }            // Attribute
        public string DataType { get; set; }            // Attribute
    }

    [Serializable]
    public class PlcAlarm
    {
        public PlcAlarm()
        {
        }

        public int PlcAlarmId { get; set; }                 // Attribute
        /// <summary>
        /// AlarmWord and AlarmBit are strings rather than numbers, so no address format is checked
        /// in this type.
        /// </summary>
        public string AlarmWord { get; set; }               // Attribute
        public string AlarmBit { get; set; }                // Attribute
        public string AlarmName { get; set; }               // Attribute
        public string AlarmDescription { get; set; }        // Attribute
        public bool Enabled { get; set; }                   // Attribute
        public virtual Plc Plc { get; set; }                // Dato non popolato dal server, inutile [Collection (PlcAlarm indexer: PlcId)]
    }

    [Serializable]
    public class PlcParameterStatus
    {
        public PlcParameterStatus()
        {
        }

        public int PlcParameterStatusId { get; set; }           // Attribute
        /// <summary>
        /// MemoryAddress and ScaleFactor are strings. The four threshold values are nullable
        /// doubles, and each can be left null independently.
        /// </summary>
        public string MemoryAddress { get; set; }               // Attribute
        public string MeasureUnit { get; set; }                 // Attribute
        public string ScaleFactor { get; set; }                 // Attribute
        public string ParameterName { get; set; }               // Attribute
        public double? ThresholdMin { get; set; }               // Attribute
        public double? ThresholdMax { get; set; }               // Attribute
        public double? CurrentThreshold { get; set; }           // Attribute
        public double? ThresholdInterval { get; set; }          // Attribute
        public bool? IncrementalThreshold { get; set; }         // Attribute

        public virtual Plc Plc { get; set; }                    // Dato non popolato dal server, inutile [Collection (PlcParameterStatus indexer: PlcId)]
        public bool Enabled { get; set; }                       // Attribute
        /// <summary>
        /// ParameterBit is nullable, so a parameter may carry no bit position at all.
        /// </summary>
        public int? ParameterBit { get; set; }                  // Attribute
        public virtual ParameterType ParameterType { get; set; }// Collection (parameterTypeDictionary indexer: String.Format(parameterType.DataType, parameterType.NumberOfBit))
        public string ParameterDescription { get; set; }        // Attribute
    }

    [Serializable]
    public class PlcSlave
    {
        public PlcSlave()
        {
        }

        /// <summary>
        /// ModbusSlaveAddress is a plain int with no range check, and PlcId links the slave to a
        /// Plc by id.
        /// </summary>
        public int ModbusSlaveAddress { get; set; }             // Attribute
        public int PlcId { get; set; }                          // Attribute
    }

    [Serializable]
    public class SparePartsTable
    {
        public SparePartsTable()
        {
        }

        /// <summary>
        /// Pairs SP_NumInTab with SP_TabRef and holds the matching Tool through the SparePart
        /// property, which stays null until set.
        /// </summary>
        public int SparePartsTableId { get; set; }              // Attribute
        public string SP_NumInTab { get; set; }                 // Attribute
        public string SP_TabRef { get; set; }                   // Attribute

        public virtual Tool SparePart { get; set; }             // @Collection(BomTool indexer: ToolCode, parentAttrs = { BT_NumInTab, BT_TabRef })
    }

    [Serializable]
    [Obsolete]
    public class UploadAttachment
    {
        /// <summary>
        /// CurrentIndex and TotalParts are plain ints, with no check here that CurrentIndex stays
        /// below TotalParts.
        /// </summary>
        public string TransferId { get; set; }
        public int CurrentIndex { get; set; }
        public int TotalParts { get; set; }
        public string FileName { get; set; }
        public int ScheduledActivityId { get; set; }
        public int ContentId { get; set; }

        /// <summary>
        /// Temporary FileStream used to create file.
        /// </summary>
        public string TempFilePath { get; set; }
        /// <summary>
        /// Holds a FileStream reference. This type neither opens nor closes the stream.
        /// </summary>
        public System.IO.FileStream FileStream { get; set; }
        public DateTime CreationDate { get; set; }
        public int? ScheduledActivityStepId { get; set; }
    }

    [Serializable]
    public class CategoryNode
    {
        /// <summary>
        /// The parameterless constructor leaves Parent null, so the node counts as a root with
        /// Level 0. ChildNodes is never created here and stays null until assigned.
        /// </summary>
        public CategoryNode()
        { }

        /// <summary>
        /// Sets only Parent and does not add this node to the parent's ChildNodes, so keeping both
        /// links matching is left to the caller.
        /// </summary>
        public CategoryNode(CategoryNode parent)
        {
            this.Parent = parent;
        }

        public int? CategoryId { get; set; }
        public int? RideId { get; set; }
        public string Description { get; set; }

        public CategoryNode Parent { get; set; }
        public List<CategoryNode> ChildNodes { get; set; }

        /// <summary>
        /// Walks up the Parent links on each read and counts the steps. A root gives 0, its child
        /// gives 1, and that child's child gives 2. The Parent chain has to end in null for the
        /// loop to finish.
        /// </summary>
        public int Level
        {
            get
            {
                int level = 0;

                CategoryNode currentNode = this.Parent;

                while (currentNode != null)
                {
                    level++;
                    currentNode = currentNode.Parent;
                }

                return level;
            }
        }
    }

    [Serializable]
    public class StepState
    {
        /// <summary>
        /// CheckedBy is a list of ints, while CheckedByDateUtc and CheckedByNote are dictionaries
        /// keyed by int. Nothing here keeps their keys matching the entries of CheckedBy.
        /// </summary>
        public int ActivityStepId { get; set; }
        public StepCheckState State { get; set; }
        public string Note { get; set; }
        public List<int> CheckedBy { get; set; }
        public Dictionary<int, DateTime> CheckedByDateUtc { get; set; }
        public Dictionary<int, string> CheckedByNote { get; set; }
        public List<Attachment> AttachmentStep { get; set; }

        // Conteniene un datetime che rappresenta l'ultima volta che la partecipazione è stata modificata
        public List<DateTime> CheckedUtcDate { get; set; }
    }
}
