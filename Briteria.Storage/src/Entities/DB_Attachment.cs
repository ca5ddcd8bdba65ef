using System;
using Briteria.Storage;
using SQLite;

namespace Briteria.Storage.Entities
{
    [Table("Attachment")]
    public class DB_Attachment
    {
        /// <summary>
        /// Local row key stored as "_id" and generated by SQLite; AttachmentId is kept as a
        /// separate column.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int Id { get; set; }

        public int AttachmentId { get; set; }

        public string FileName { get; set; }   // Nome dell'allegato, compreso di estensione

        public string FullFilePath { get; set; } // Url sul serverweb. Il Path locale può essere ricavato concatenando DataService_ApplicationPath con ScheduledActivity_Attachment_LocalPath 

        public string ThumbFilePath { get; set; } // Se l'allegato è un immagine, contiene l'url del thumb corrispondente sul serverweb. Vuoto se non è un'immagine.

        public string TempFilePath { get; set; } // Path locale in cui viene salvato l'allegato quando viene aperto temporaneamente con una app esterna ad Agilis.

        public string Note { get; set; } 

        /// <summary>
        /// In this table UploadDate, not a LastModify property, carries the LastModify attribute.
        /// </summary>
        [LastModify]
        public DateTime UploadDate { get; set; } 

        public int ContentId { get; set; }   // 1:Image; 2:Document; 3:Messaggio; 4:URL; 5:ReportProne

        public string ContentDescription { get; set; }
        public bool IsThumbnail { get; set; } = false;

        public int FileDataId { get; set; }

        /// <summary>
        /// Availability flags default to false until set explicitly.
        /// </summary>
        public bool FileLocalAvailable { get; set; } = false;

        public bool FileRemoteAvailable { get; set; } = false;

         public long FileSize { get; set; } 

         public string Extension { get; set; } // Contiene i caratteri dell'estensione puntata. Esempio: .jpg .docx

        public int? CategoryId { get; set; } 

        public int? RideId { get; set; }

        // Fields that specify the Entity (1) that the attachment is linked to
        public int? ToolId { get; set; }

        // Fields that specify the Entity (2) that the attachment is linked to
        public int? ActivityId { get; set; } 
        public int? ScheduledActivityId { get; set; }
        public int? StepId { get; set; }
        public int? UserId { get; set; }

        public bool ToUpload { get; set; } 

        public bool ToDownload { get; set; } 


        public Guid? LocalToken { get; set; } // local token

        // Fields that specify where the attachment is linked.
        public string StepName { get; set; }

        public int? StepIndex { get; set; }

        public string FieldName { get; set; }

        /// <summary>
        /// Not stored, so it is always false when a row is read back from the table.
        /// </summary>
        [Ignore]
        public bool IsAction { get; set; } = false;

        public bool IsGenericSparePart { get; set; } = false;
    }
}
