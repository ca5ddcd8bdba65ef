using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Filtro la query restituendo i valori relativi all'utente e ai suoi ruoli
    /// </summary>
    [Serializable]
    public class CmdGetCustomFinalStepStates : CmdBase
    {
       
    }

    /// <summary>
    /// Reply to CmdGetCustomFinalStepStates. The list is scoped to the session user and their
    /// roles.
    /// </summary>
    [Serializable]
    public class ResGetCustomFinalStepStates : ResBase
    {
        public List<CustomFinalStepState> CustomFinalStepStates { get; set; }
    }
}
