using System;
using System.Collections.Generic;

using Android.Content;

using Briteria.UIEntities.Enums;

namespace Briteria.UserInterface.Helpers
{
    public static class ActivityTypeExtensions
    {
        /// <summary>
        /// Values are read once, when the type initializes, so later culture changes are not
        /// reflected; Undefined maps to an empty string.
        /// </summary>
        private static readonly Dictionary<ActivityType, string> Descriptions = new Dictionary<ActivityType, string>
        {
            { ActivityType.Undefined, ""},
            { ActivityType.Maintenance, AppResources.ActivityTypeEnum_maintenance },
            { ActivityType.Alarm, AppResources.ActivityTypeEnum_alarm },
            { ActivityType.Inspection, AppResources.ActivityTypeEnum_inspection },
            { ActivityType.Straordinary, AppResources.ActivityTypeEnum_straordinary }
        };

        public static string GetDescription(this ActivityType type, Context context)
        {
            //You do not have to check if the Resources is null when Context is not null,
            //but caution that some Context implementations can return null when calling the getResources() method.
            //https://developer.android.com/reference/android/content/Context.html#getResources()
            if (context?.Resources == null)
            {
                // Without resources, the enum member name is returned instead of localized text.
                return Enum.GetName(typeof(ActivityType), type);
            }

            // Types missing from the table fall back to the enum name; an undefined numeric value
            // gives null.
            if (!Descriptions.ContainsKey(type))
            {
                return Enum.GetName(typeof(ActivityType), type);
            }

            return Descriptions[type];
        }

    }
}
