/*
 * Serializable note text with its User author and date.
 */
using rides.protocol;
using System;

namespace Briteria.UIEntities.Entities
{
    [Serializable]
    public class UserNote
    {
        public User User { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
    }
}
