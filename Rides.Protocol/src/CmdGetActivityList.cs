using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce la lista delle attività filtrate secondo le
    /// preferenze dell'utente filtrandole per stato e per data.
    /// </summary>
    [Serializable]
    [Obsolete]
    public class CmdGetActivityList : CmdBase
    {
        /// <summary>
        /// IsToPerform viene usato in combinazione con ActivityState
        /// in questo modo se impostato a true:
        /// - Waiting: Restituisce le activity con stato ToPerform e Suspended
        /// - Running: Restituisce le activity con stato Running
        /// - Paused:  Restituisce le activity con stato Paused
        /// - Ended:   Restituisce le activity con stato Ended e Suspended
        /// altrimenti false:
        /// - Waiting: Restituisce le activity con stato ToPerform
        /// - Running: Restituisce le activity con stato Running
        /// - Paused:  Restituisce le activity con stato Paused
        /// - Ended:   Restituisce le activity con stato Ended
        /// </summary>
        public bool IsToPerform { get; set; }
        /// <summary>
        /// There is no separate Waiting flag. IsToPerform plays that role, and the state flags map
        /// to activity states as described above IsToPerform.
        /// </summary>
        public bool IsRunning { get; set; }
        /// <summary>
        /// Paused flag, used together with the other state flags.
        /// </summary>
        public bool IsPaused { get; set; }
        /// <summary>
        /// Ended flag. With IsToPerform true it also brings in Suspended activities.
        /// </summary>
        public bool IsFinished { get; set; }

        /// <summary>
        /// Optional lower bound of the date filter. It is nullable so the client can leave it
        /// unset.
        /// </summary>
        public DateTime? FromDate { get; set; }
        /// <summary>
        /// Optional upper bound of the date filter. It is nullable so the client can leave it
        /// unset.
        /// </summary>
        public DateTime? ToDate { get; set; }

        /// <summary>
        /// Applica il filtro alla request solo se viene impostata ad un valore.
        /// Appicato all'activity stesso.
        /// </summary>
        public List<UrgencyCode> UrgencyCodes { get; set; }

        /// <summary>
        /// Applica il filtro alla request solo se viene impostata ad un valore.
        /// A almeno una delle attività schedulate che compongono l'activity.
        /// </summary>
        public List<ActivityType> ActivityTypes { get; set; }

        /// <summary>
        /// Applica il filtro alla request solo se viene impostata ad un valore.
        /// Applicato all'activity stesso.
        /// </summary>
        public List<int> ActivityId { get; set; }

        /// <summary>
        /// Applica il filtro alla request solo se viene impostata ad un valore.
        /// </summary>
        public bool? NeedInstruments { get; set; }

        /// <summary>
        /// Applica il filtro alla request solo se viene impostata ad un valore.
        /// </summary>
        public bool? NeedSpareParts { get; set; }

        /// <summary>
        /// Nel filtro seleziona tutti i rides scelti nel semaforo.
        /// Le attività selezionati saranno tutte quelle collegate ad almeno
        /// uno dei rides selezioati nel semaforo.
        /// Applica il filtro alla request solo se viene impostata ad un valore.
        /// </summary>
        public List<int> Rides { get; set; }

        /// <summary>
        /// Nel filtro seleziona tutti le categorie scelti nel semaforo.
        /// Le attività selezionati saranno tutte quelle collegate ad almeno
        /// una delle categorie selezioati nel semaforo.
        /// Applica il filtro alla request solo se viene impostata ad un valore.
        /// </summary>
        public List<int> Categories { get; set; }


        /// <summary>
        /// Filtro per attività che contengano all'interno l'operatoreName
        /// </summary>
        public string OperatorName { get; set; }

        /// <summary>
        /// Filtro per attività che contengano all'interno l'activityName
        /// </summary>
        public string ActivityName { get; set; }

        /// <summary>
        /// Attiva la ritornata di attività distinte in caso di duplicati nel filtro.
        /// </summary>
        public bool? Distinct { get; set; }

        /// <summary>
        /// Numero di elementi per pagina
        /// </summary>
        public int MaxElementPerPage { get; set; }

        /// <summary>
        /// Pagina da ritornare 
        /// </summary>
        public int? PageNumber { get; set; }

        /// <summary>
        /// Restituisce solo il numero di attività che verificano il filtro.
        /// </summary>
        public bool ReturnOnlyNumberOfElement { get; set; }
    }

    /// <summary>
    /// Reply to CmdGetActivityList. TotalElements and TotalPages describe the whole filtered set,
    /// while Activities holds only one page. For example, 45 matches at a MaxElementPerPage of 20
    /// span 3 pages.
    /// </summary>
    [Serializable]
    public class ResGetActivityList : ResBase
    {
        /// <summary>
        /// The returned page of activities. PageReturned says which page this is, and it may differ
        /// from the requested PageNumber.
        /// </summary>
        public List<ScheduledActivity> Activities { get; set; }

        /// <summary>
        /// Contiene il numero di pagina restituita per via
        /// del numero troppo alto di requests.
        /// </summary>
        public int PageReturned { get; set; }

        /// <summary>
        /// Numero di pagine della query
        /// </summary>
        public int TotalPages { get; set; }

        /// <summary>
        /// Numero di elementi della query
        /// </summary>
        public int TotalElements { get; set; }

    }
}
