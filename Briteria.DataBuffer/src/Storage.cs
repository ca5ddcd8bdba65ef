/*
 * Keeps application-wide state in static members: the current scheduled activity and its extra
 * information, the scheduled activity pairs, the category and ride lists with the user's
 * selection, the shared attachment cache, and connection, loading and file-transfer flags and
 * lists. Every member is static, so all callers read and change the same instances, and the list
 * getters hand out the live lists rather than copies.
 */
using Briteria.UIEntities.Entities;
using rides.protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteria.DataBuffer
{
    public static class Storage
    {
        public static int CACHE_SCHEDULE_ACTIVITY = 3;

        public static bool ActivitiesPendingChangeScheduledActivityList = false;

        public static List<ScheduledActivity> previousScheduledActivity = new List<ScheduledActivity>();
        public static List<ScheduledActivity> nextScheduledActivity = new List<ScheduledActivity>();
        public static List<DataFileCache> sparePartList = new List<DataFileCache>();

        private static ScheduledActivity currentScheduledActivity;

        public static ScheduledActivity CurrentScheduledActivity
        {
            get
            {
                return currentScheduledActivity;
            }
            set
            {
                // Whatever value is assigned, including null, is what gets stored; the instance
                // created when the field is null is replaced right away.
                if (currentScheduledActivity == null)
                {
                    currentScheduledActivity = new ScheduledActivity();
                }
                currentScheduledActivity = value;
            }
        }

        /// <summary>
        /// additional information in base to current user, ScheduledActivity and Activity
        /// </summary>
        static RunningActivityAdditionalInformation currentRunningActivityAdditionalInformation;

        public static RunningActivityAdditionalInformation CurrentRunningActivityAdditionalInformation
        {
            get
            {
                return currentRunningActivityAdditionalInformation;
            }
            set
            {
                if (currentRunningActivityAdditionalInformation == null)
                {
                    currentRunningActivityAdditionalInformation = new RunningActivityAdditionalInformation();
                }
                currentRunningActivityAdditionalInformation = value;
            }
        }

        public static int UserID { get; set; }

        /// <summary>
        /// Gets or sets the scheduled activity list.
        /// The first int corresponds to the organizationScheduledActivityId
        /// The last one corresponds to the session id!!!
        /// </summary>
        /// <value>The scheduled activity list.</value>
        static List<KeyValuePair<int, int>> scheduledActivityList;

        public static List<KeyValuePair<int, int>> ScheduledActivityList
        {
            get
            {
                return scheduledActivityList;
            }
            set
            {
                if (scheduledActivityList == null)
                {
                    scheduledActivityList = new List<KeyValuePair<int, int>>();
                }
                scheduledActivityList = value;
            }
        }

        static List<UIEntities.Entities.CategoryRide> CategoryRide = new List<UIEntities.Entities.CategoryRide>();
        static List<UIEntities.Entities.CategoryRide> SelectedCategoryRide = new List<UIEntities.Entities.CategoryRide>();

        /// <summary>
        /// Static field with no initializer, so it is null until assigned; until
        /// InitAttachmentCache is called on the instance, its add methods return null.
        /// </summary>
        public static AttachmentCache Cache;


        /// <summary>
        /// A null list is ignored and the previous contents are kept; otherwise the contents are
        /// replaced while the list object stays the same, so references obtained from
        /// GetCategoryRideList see the new items.
        /// </summary>
        public static void SetCategoryRideList(List<UIEntities.Entities.CategoryRide> KVP)
        {

            if (KVP != null)
            {
                CategoryRide.Clear();
                CategoryRide.AddRange(KVP);
            }
        }

        /// <summary>
        /// An index past the end returns a new empty CategoryRide instead of throwing; e.g. with 3
        /// items, index 3 gives a fresh object. A negative index still throws
        /// ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public static CategoryRide GetCategoryRide(int index)
        {
            if (index >= CategoryRide.Count)
            {
                return new CategoryRide();
            }
            return CategoryRide[index];
        }

        /// <summary>
        /// Clears first, so a null argument leaves the selection empty before AddRange throws
        /// ArgumentNullException.
        /// </summary>
        public static void SetSelectedCategoryRide(List<UIEntities.Entities.CategoryRide> KVP)
        {
            SelectedCategoryRide.Clear();
            SelectedCategoryRide.AddRange(KVP);
        }


		public static List<UIEntities.Entities.CategoryRide> GetSelectedCategoryRide()
		{
			return SelectedCategoryRide;
		}

        public static List<UIEntities.Entities.CategoryRide> GetCategoryRideList()
        {
            return CategoryRide;
        }

		/// <summary>
		/// Keeps only selected entries of type Category and returns their ids in selection order;
		/// entries of type Ride are collected by GetSelectedRideIDList.
		/// </summary>
		public static List<int> GetSelectedCategoryIDList()
		{
			List<int> ret = new List<int>();

            SelectedCategoryRide.ForEach(cat => {
                if (cat.Type == UIEntities.Entities.CategoryRide.CategoryType.Category)
                {
                    ret.Add(cat.CategoryRideID);
                }});

			return ret;
		}

		public static List<int> GetSelectedRideIDList()
		{
			List<int> ret = new List<int>();

			SelectedCategoryRide.ForEach(cat =>
			{
				if (cat.Type == UIEntities.Entities.CategoryRide.CategoryType.Ride)
				{
					ret.Add(cat.CategoryRideID);
				}
			});

			return ret;
		}

        public static bool IsCategoryRideListPresent()
        {
            if (CategoryRide.Count <= 0)
            {
                return false;
            }
            return true;
        }

		public static bool IsSelectedCategoryRidePresent()
		{
			if (SelectedCategoryRide.Count <= 0)
			{
				return false;
			}
			return true;
		}

		public static void ClearSelectedCategoryRide()
		{
			SelectedCategoryRide.Clear();
		}

		public static bool ConnectionPresent { get; set; }

        public static bool ServiceLoadingRunning { get; set; }

        /// <summary>
        /// Auto-property with no initializer, so it is null until assigned, like the other list
        /// properties that follow.
        /// </summary>
        public static List<string> UploadingFileList { get; set; }

        /// <summary>
        /// metod download.
        /// With this list we know if any file has contain a route file downloading
        /// </summary>
        public static List<string> DownloadingFileList { get; set; }
        public static List<string> DownloadingDocFileList { get; set; }

        /// <summary>
        /// a variable for know if any object as a route index is currently downloading
        /// [NOT TO USE]
        /// </summary>
        public static string NowInDownloading { get; set; }

        /// <summary>
        /// Users the list.
        /// All users information (alias, color and tag)
        /// </summary>
        /// <value>The user list.</value>
        public static List<User> UserList { get; set; }
    }

}
