using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Restituisce lista delle spareparts di un ride.
    /// </summary>
    [Serializable]
    public class CmdGetRideSpareParts : CmdBase
    {
        /// <summary>
        /// Ride whose spare parts are listed. The reply types them as Tool.
        /// </summary>
        public int RideId { get; set; }
    }

    [Serializable]
    public class ResGetRideSpareParts : ResBase
    {
        public List<Tool> SpareParts { get; set; }
    }

    /// <summary>
    /// Da appliucare alla lista delle spareparts restituisce
    /// quella che è la lista delle spareparts che possono essere
    /// rimosse in quanto non sono presenti all'interno degli
    /// attachments di eventuali attività collegate a questo ride.
    /// La lista restituita non contiene alcun campo oltre l'id.
    /// </summary>
    [Serializable]
    public class CmdGetSparePartsRemoved : CmdBase
    {
        /// <summary>
        /// Spare parts currently held by the ride. The reply returns only ids.
        /// </summary>
        public List<SparePartLite> ExistingSpareParts { get; set; }
    }

    [Serializable]
    public class ResGetSparePartsRemoved : ResBase
    {
        /// <summary>
        /// The subset that no attachment of a linked activity references.
        /// </summary>
        public List<SparePartLite> RemovableSpareParts{ get; set; }
    }
}
