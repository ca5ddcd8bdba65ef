/*
 * Property bag for one activity entry: id, status, priority, date, group and name; deriving from
 * Java.Lang.Object lets it pass to Android APIs.
 */
using System;

namespace Briteria.UserInterface.Datastore
{
    public class ActivitiesFound : Java.Lang.Object
    {
        public int Id { get; set; }
        public int Status { get; set; }
        public DateTime Date { get; set; }
        public int Priority { get; set; }
        public string Group { get; set; }
        public string Name { get; set; }
    }
}
