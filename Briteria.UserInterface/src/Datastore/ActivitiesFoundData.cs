/*
 * Wraps a list of ActivitiesFound entries, which the constructor creates empty so a new instance
 * starts with a non-null list.
 */
using System.Collections.Generic;

namespace Briteria.UserInterface.Datastore
{
    class ActivitiesFoundData
    {
        public List<ActivitiesFound> activitiesFound { get; set; }

        public ActivitiesFoundData() 
        {
            this.activitiesFound = new List<ActivitiesFound>();
        }
    }
}
