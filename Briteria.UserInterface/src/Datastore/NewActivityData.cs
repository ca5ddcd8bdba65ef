/*
 * Carries the input for a new activity: a title, a comment, and a map from an activity type key to
 * a true or false flag for that type.
 */
using Briteria.UIEntities.Entities;
using Briteria.Utils;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace Briteria.UserInterface.Datastore
{
    class NewActivityData
    {
        public string title_body { get; set; }
        public string comment_body { get; set; }
        public Dictionary<string, bool> activityType_data { get; set; }

        public NewActivityData() {
        }
    }
}
