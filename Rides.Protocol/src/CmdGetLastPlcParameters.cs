using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Comando per avere lo stato degli ultimi parametri
    /// Generalmente se si usa il filtro di massimo valore
    /// assieme al sotto filtro per singolo parametro di PLC
    /// records = 1 si ottiene l'ultimo valore di ogni parametro, in
    /// quanto del medesimo parametro esistono più timerick.
    /// Se non vengono usati sotto-filtri viene restituito un numero di
    /// record pari al numero di parametri e potrebbero capitare parametri
    /// con time tick differenti e inoltre diversi parametri dello stesso timetick
    /// </summary>
    [Serializable]
    public class CmdGetLastPlcParameters : CmdBase
    {
        /// <summary>
        /// With LastRecords 1 and three parameters, expect three records: the latest tick of each.
        /// With -1, every stored tick of each parameter comes back.
        /// </summary>
        public int PlcParameterStatusId { get; set; }
        /// <summary>
        /// Se valorizzato a -1: revitirà tutti i parametrisenza alcun limite di records
        /// se valorizzato sopra 0: verrà applicato il numero massimo di records per il parametro del plc
        /// </summary>
        public int LastRecords { get; set;}
    }

    /// <summary>
    /// Parametri
    /// </summary>
    [Serializable]
    public class ResGetLastPlcParameters : ResBase
    {
        public List<PlcParameterStatusRaw> Parameters { get; set; }

    }
}
