using System;
using SQLite;

namespace Briteria.Storage.Entities
{    
    [Table("StepList")]
    public class DB_StepList
    {
        /// <summary>
        /// Nullable key, so SQLite assigns it on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? StepListId { get; set; }

        public int ScheduledActivityId { get; set; }

        public string StepName { get; set; }
        /// <summary>
        /// There is no unique constraint on ScheduledActivityId, StepName and StepIndex; the Guid
        /// below distinguishes instances.
        /// </summary>
        public int StepIndex { get; set; }

        public bool Critical { get; set; }

        public bool PicRequired { get; set; }

        public string StepTitle { get; set; }

        public bool? Dirty { get; set; } //Non usato; 

        public Guid Guid { get; set; } //QuestoValoreSrvEliminato Usato come UniqueKey per il caso in cui una StepList venga aggiunta mentre il dispositivo è online. All'invio del primo gruppo di stati se la risposta è leggi nuova nstep list dopo averla splittata usa questo campo per capire se l'istanza è già presente oppure devo aggiungerla

    }
}
