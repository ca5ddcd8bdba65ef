/*
 * Holds process-wide notification flags in static volatile fields, so a write from one thread is
 * visible to reads on others. Alarm and activity flags stay set until explicitly cleared, while a
 * message notification raises one flag per page, and each page consumes its own flag once through
 * AnyMessageNotification.
 */
using System.Collections.Generic;

namespace Briteria.DataBuffer
{
    public static class NotificationStorage
    {
        static volatile bool anyAlarmNotification = false;
        static volatile bool anyActivityNotification = false;
        static volatile bool anyMessageNotification = false;

        static volatile bool MainMenuMessageNotification = false;
        static volatile bool MessageInOutMessageNotification = false;
        static volatile bool MessageReadMessageNotification = false;

        static List<int> discussionsList = new List<int>();

        /// <summary>
        /// Appends without removing duplicates; List.AddRange throws ArgumentNullException for a
        /// null list.
        /// </summary>
        public static void AddDiscussions(List<int> _discussions)
        {
            discussionsList.AddRange(_discussions);
        }

        public static void AddAlarmNotification()
        {
            anyAlarmNotification = true;
        }

        public static void AddActivityNotification()
        {
            anyActivityNotification = true;
        }

        public static void clearAlarmNotification()
        {
            anyAlarmNotification = false;
        }

        public static void clearActivityNotification()
        {
            anyActivityNotification = false;
        }

        public static bool AnyAlarmNotification()
        {
            return anyAlarmNotification;
        }

        public static bool AnyActivityNotification()
        {
            return anyActivityNotification;
        }

        /// <summary>
        /// Sets every page flag at once, so each of the three pages reports the same message one
        /// time.
        /// </summary>
        public static void AddMessageNotification()
        {
            anyMessageNotification = true;

            MainMenuMessageNotification = true;
            MessageInOutMessageNotification = true;
            MessageReadMessageNotification = true;
        }

        /// <summary>
        /// Returns the page's flag and resets it, so a second call returns false until the next
        /// AddMessageNotification. An unknown page name returns false and changes nothing.
        /// </summary>
        public static bool AnyMessageNotification(string page)
        {
            bool ret = false;

            switch (page)
            {
                case "MainMenu":
                    ret = MainMenuMessageNotification;
                    MainMenuMessageNotification = false;
                    break;

                case "MessageInOut":
                    ret = MessageInOutMessageNotification;
                    MessageInOutMessageNotification = false;
                    break;

                case "MessageRead":
                    ret = MessageReadMessageNotification;
                    MessageReadMessageNotification = false;
                    break;
            }
            return ret;
        }
    }
}
