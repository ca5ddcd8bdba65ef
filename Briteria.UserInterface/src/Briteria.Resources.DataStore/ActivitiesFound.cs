/*
 * Plain records for found activities, each a Java.Lang.Object so it can be handed to Android APIs,
 * and a holder whose list is created empty by its constructor so callers can add to it at once.
 */
using Android.Graphics;
using Java.Interop;
using Java.Lang;
using Java.Security;
using System;
using System.Collections.Generic;

namespace Briteria.Resources.DataStore
{
    public class ActivitiesFound: Java.Lang.Object
    {
        public int Id { get; set; }
        public int Status { get; set; }
        public DateTime Date { get; set; }
        public int Priority { get; set; }
        public string Group { get; set; }
        public string Name { get; set; }
    }

    class ActivitiesFoundData
    {
        public List<ActivitiesFound> activitiesFound { get; set; }

        public ActivitiesFoundData()
        {
            this.activitiesFound = new List<ActivitiesFound>();
        }
    }
}
