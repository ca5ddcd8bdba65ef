using System;
namespace Briteria.UIEntities.Enums
{
    // The values are the server's UrgencyCodeId (ConstActivityUrgency: Low = 1, Medium, High).
    [Serializable]
    public enum ActivityUrgency
    {
        None = 0,
        NotUrgent = 1,
        Urgent = 2,
        VeryUrgent = 3,
        /// <summary>
        /// These aliases share their values, so formatting 1 or 3 may return either name.
        /// </summary>
        Ordinary = NotUrgent,
        Emergency = VeryUrgent,
    }
}
