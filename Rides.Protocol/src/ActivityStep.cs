/*
 * Defines serializable, data-only types for activity steps, activity types, attachments,
 * categories, contents, groups, parts of the day and rides, with no logic beyond auto-properties.
 * The types refer to each other both through integer ids and through object references. Content
 * holds a list of Category, Group holds a list of User, and Ride holds one Plc. Attachment carries
 * a Content plus nullable ids that can point it at a ride, category, tool, activity, scheduled
 * activity or step. Each value keeps its type's default until a caller or deserializer sets it, so
 * unset lists and strings are null and unset ints are 0.
 */
using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Carries two integer ids, ActivityStepId and LocalActivityStepId, and both read 0 when never
    /// assigned. LocalToken is a nullable Guid, so its absence shows as null rather than as a
    /// value.
    /// </summary>
    [Serializable]
    public class ActivityStep
    {
        public int ActivityStepId { get; set; }                 // Attribute
        public Guid? LocalToken { get; set; }                   // Attribute

        public string ShortDescr { get; set; }                  // Attribute
        public string LongDescr { get; set; }                   // Attribute
        public bool PictureRequired { get; set; }               // Attribute
        /// <summary>
        /// IsLocalAdded and IsLocalDeleted are independent bools, so nothing in this type stops
        /// both from being true together.
        /// </summary>
        public bool IsLocalAdded { get; set; }                  // Attribute
        public bool IsLocalDeleted { get; set; }                // Attribute

        public int Index { get; set; }                          // Attribute
        public int LocalActivityStepId { get; set; }            // Attribute

        public string DescrizioneMisura { get; set; }           // Attribute
        /// <summary>
        /// Both are nullable doubles, so each can be left null independently of the other and of
        /// DescrizioneMisura.
        /// </summary>
        public double? ValoreMassimo { get; set; }              // Attribute
        public double? ValoreMinimo { get; set; }               // Attribute

        /// <summary>
        /// Four separate nullable int slots rather than a list, so at most four values fit, and an
        /// empty slot is null.
        /// </summary>
        public int? Attach1 { get; set; }                       // Attribute
        public int? Attach2 { get; set; }                       // Attribute
        public int? Attach3 { get; set; }                       // Attribute
        public int? Attach4 { get; set; }                       // Attribute
    }

    [Serializable]
    public class ActivityType
    {
        public int ActivityTypeId { get; set; }                 // Attribute
        public string Description { get; set; }                 // Attribute
    }

    [Serializable]
    public class Attachment
    {
        /// <summary>
        /// AttachmentId and FileDataId are plain ints that read 0 when unset, whereas
        /// LocalAttachmentId is nullable, so a missing local id is null instead of 0.
        /// </summary>
        public int AttachmentId { get; set; }                   // Attribute
        public int FileDataId { get; set; }                     // Attribute

        public Guid? LocalToken { get; set; }                   // Attribute
        public int? LocalAttachmentId { get; set; }             // Attribute

        public string FileName { get; set; }                    // Attribute
        public string Note { get; set; }                        // Attribute
        /// <summary>
        /// UploadDate is a non-nullable DateTime, so an attachment built without setting it carries
        /// DateTime.MinValue.
        /// </summary>
        public DateTime UploadDate { get; set; }                // Attribute
        public int ContentId { get; set; }                      // Attribute
        /// <summary>
        /// Size is a long, so sizes beyond the int range still fit.
        /// </summary>
        public long Size { get; set; }                          // Attribute
        public bool MissingOnFs { get; set; }                   // Attribute
        /// <summary>
        /// This and the other link ids below are separate nullable ints, and this type does not
        /// limit how many of them are set at once.
        /// </summary>
        public int? ScheduledActivityStepId { get; set; }       // Attribute

        // Attachment on ride
        public int? CategoryId { get; set; }                    // Attribute
        public int? RideId { get; set; }                        // Attribute
        public int? ToolId { get; set; }                        // Attribute
        public int? ActivityId { get; set; }                    // Attribute

        // Attachment on scheduled activity step
        public int? ScheduledActivityId { get; set; }           // Attribute 

        /// <summary>
        /// Temporary Attachment property
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Temporary Attachment property
        /// </summary>
        public string TemporaryAttachmentID { get; set; } // => AttachmentId

        /// <summary>
        /// Temporary Attachment property
        /// </summary>
        public Content Content { set; get; } // => ContentId

        /// <summary>
        /// StepName, StepIndex and FieldName have the same names and types as the three-field set
        /// on ActivityData and ActivityDataScript.
        /// </summary>
        public string StepName { get; set; }
        public int StepIndex { get; set; }
        public string FieldName { get; set; }

        // Nuovo flag: se true identifica l'utilizzo generico di un ricambio
        public bool IsGenericSparePart { get; set; }
    }

    [Serializable]
    public class Category
    {
        public int CategoryId { get; set; }                     // Attribute
        /// <summary>
        /// RootCategoryId is nullable here, so a category may have no root id, while Ride holds its
        /// RootCategoryId as a plain int.
        /// </summary>
        public int? RootCategoryId { get; set; }                // Attribute
        public string Description { get; set; }                 // Attribute
        public bool Removed { get; set; }                       // Attribute
        public int Version { get; set; }                        // Attribute
        public DateTime LastModify { get; set; }                // Attribute
    }

    [Serializable]
    public class Content
    {
        public int ContentId { get; set; }                      // Attribute
        public string Description { get; set; }                 // Attribute
        public bool DefaultRide { get; set; }                   // Attribute
        public bool DefaultOthers { get; set; }                 // Attribute
        /// <summary>
        /// Holds whole Category objects, each with its own RootCategoryId. The list is null until
        /// assigned, because Content has no constructor that creates it.
        /// </summary>
        public List<Category> Category { get; set; }            // (Content indexer: ContentId)
    }

    [Serializable]
    public class Group
    {
        public int GroupId { get; set; }                        // Attribute
        public string Note { get; set; }                        // Attribute
        public string LongDescr { get; set; }                   // Attribute
        public string ShortDescr { get; set; }                  // Attribute

        /// <summary>
        /// Group.User and User.Group reference each other, so a fully filled graph can lead from a
        /// group to its users and back to the same group.
        /// </summary>
        public List<User> User { get; set; }                    // Collection (Group indexer: GroupId, joinTable=GroupUserRel)
    }

    [Serializable]
    public class PartOfDay
    {
        public int PartOfDayId { get; set; }                    // Attribute
        public string ShortDesc { get; set; }                   // Attribute
        public string LongDesc { get; set; }                    // Attribute
    }

    [Serializable]
    public class Ride
    {
        public int RideId { get; set; }                                                  // Attribute
        public int RootCategoryId { get; set; }                                          // Attribute
        public string Name { get; set; }                                                 // Attribute
        public string Description { get; set; }                                          // Attribute
        /// <summary>
        /// Spare parts are held only as integer ids here, not as SparePart objects.
        /// </summary>
        public List<int> SparePartIds { get; set; }                                      // Collection (SparePart indexer: SparePartId, joinTable=RideSparePart)
        public int Version { get; set; }                                                 // Attribute
        public DateTime LastModify { get; set; }                                         // Attribute

        /// <summary>
        /// Holds one Plc object, not a list, and stays null when unset.
        /// </summary>
        public Plc Plc { get; set; }                                                     // Collection (Plc indexer: PlcId)
    }
}
