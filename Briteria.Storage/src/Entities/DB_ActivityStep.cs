/*
 * Maps an ActivityStep row: one step of a scheduled activity with its descriptions, order, picture
 * requirement, measurement bounds, up to four attachment ids, and the step's current note and
 * state timestamp.
 */
using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("ActivityStep")]
    public class DB_ActivityStep
    {
        /// <summary>
        /// Local key in _id, assigned by SQLite on insert; StepId carries the step's own id.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("_id")]
        public int? Id { get; set; }

        public int ScheduledActivityId { get; set; }

        public int StepId { get; set; }

        public string ShortDescr { get; set; }

        public string LongDescr { get; set; }

        public int Index { get; set; }

        public bool PictureRequired { get; set; }

        // local token
        public Guid? LocalToken { get; set; }


        public string DescrizioneMisura { get; set; }
        /// <summary>
        /// ValoreMassimo and ValoreMinimo are nullable, so a step may have no bound on either side.
        /// </summary>
        public double? ValoreMassimo { get; set; }
        public double? ValoreMinimo { get; set; }


        public int? Attach1 { get; set; }
         public int? Attach2 { get; set; } 
         public int? Attach3 { get; set; } 
         public int? Attach4 { get; set; } 
        
         public int? LocalScheduledActivityId { get; set; } 
        
         public int? LocalStepId { get; set; }

        // state of the step, kept in step with its DB_ActivityStepState (ActivityDbRepoAsync.CheckActivityStepStatesAreDistinct)
        public string Note { get; set; }
        public DateTime StateLastModify { get; set; }
        public bool Dirty { get; set; } = false;
    }
}
