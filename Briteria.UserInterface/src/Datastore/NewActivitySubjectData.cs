/*
 * Models activity subjects arranged in named groups. Each subject has a name, a list of integer
 * image values and checked and visible flags, and NewActivitySubjectData holds the list of groups.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace Briteria.UserInterface.Datastore
{
	public class ActivitySubject : Java.Lang.Object
	{
		public string name { get; set; }
		public List<int> images { get; set; }
		public bool isChecked { get; set; }
		public bool isVisible { get; set; }

		public ActivitySubject() : base() {
			this.images = new List<int>();
		}
	}
	public class ActivitySubjectGroup : Java.Lang.Object
	{
		/// <summary>
		/// Shared by all groups and never reset: each constructor copies it into Id and then
		/// increments it, so the first group gets 0 and the next gets 1.
		/// </summary>
		public static int count = 0;
		public string groupName { get; set; }
		public List<ActivitySubject> subjects;
		public int Id { get; set; }

		public ActivitySubjectGroup() : base() {
			this.subjects = new List<ActivitySubject>();
			this.Id = count; count++;
		}

		/// <summary>
		/// Removes only the first subject whose name compares equal, case-sensitively. Later
		/// duplicates stay, and when nothing matches the list is left unchanged.
		/// </summary>
		public void Remove(string subjectToRemove)
		{
			for(int item = 0; item < subjects.Count; item++)
			{
				if (string.Compare(subjects[item].name, subjectToRemove) == 0)
				{
					subjects.RemoveAt(item);
					return;
				}
			}
		}
		public void Remove(int subjectToRemove)
		{
			this.subjects.RemoveAt(subjectToRemove);
		}
	}
    class NewActivitySubjectData
    {
        public List<ActivitySubjectGroup> activitySubjectGroup_data { get; set; }
        public NewActivitySubjectData() {
            this.activitySubjectGroup_data = new List<ActivitySubjectGroup>();
        }
    }
}
