/*
 * Flat record of an activity's details. State, dates, type codes, periodicity and similar values
 * are all kept as strings, next to a list of integer images.
 */
using Briteria.UIEntities.Entities;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace Briteria.UserInterface.Datastore
{
    class TakeActivityData
    {
        public string state { get; set; }
        public string deadline_date { get; set; }
        public string type_activity { get; set; }
        public string  type_scheduled_activity { get; set; }
        public string carousel { get; set; }
        public string urgency_code { get; set; }
        public string to_do { get; set; }
        public string attention { get; set; }
        public string notice_period { get; set; }
        public string periodicity { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays null until it is assigned.
        /// </summary>
        public List<int> images { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
    }
}
