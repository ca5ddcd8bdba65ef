using System;
using Android.App;
using Android.Content;
using Android.Views;
using Briteria.Common;
using Briteria.Storage.Entities;

namespace Briteria.UserInterface.Utils
{
    public static class GuiHelper
    {
        /// <summary>
        /// Each enum aliases a single RRConstants.Transition value, so its int cast matches a case
        /// in ExecuteTransition.
        /// </summary>
        public enum TransitionsEnum { SlideRight = RRConstants.Transition.LeftToRight }
        public enum Transition { Slide_UP = RRConstants.Transition.BottomToTop }
        public enum TransitionType { Slide_inverse = RRConstants.Transition.RightToLeft }
        public enum TransitionTypeFlag { FromLeftToRight_Hide = RRConstants.Transition.LeftToRight }

        /// <summary>
        /// Android applies OverridePendingTransition only right after StartActivity or Finish. A
        /// missing extra reads as 0, and values without a case keep the default animation.
        /// </summary>
        public static void ExecuteTransition(Activity activity, Intent data)
        {
            switch ((RRConstants.Transition)data.GetIntExtra(RRConstants.TransitionIntentName, 0))
            {
                case RRConstants.Transition.TopToBottom:
                    activity.OverridePendingTransition(Resource.Animation.new_activity_from_top_to_bottom, Resource.Animation.current_activity_from_top_to_bottom);
                    break;
                case RRConstants.Transition.LeftToRight:
                    activity.OverridePendingTransition(Resource.Animation.new_activity_from_left_to_right, Resource.Animation.current_activity_from_left_to_right);
                    break;
                case RRConstants.Transition.BottomToTop:
                    activity.OverridePendingTransition(Resource.Animation.Enter_Bottom_To_Top, Resource.Animation.Exit_Bottom_To_Top);
                    break;
                case RRConstants.Transition.RightToLeft:
                    activity.OverridePendingTransition(Resource.Animation.trans_right_in, Resource.Animation.trans_right_out);
                    break;
            }
        }

        /// <summary>
        /// Turns the two-character sequences backslash-n and backslash-t into real newline and tab
        /// characters. A null text gives null.
        /// </summary>
        public static string ReplaceSpecialCharacters(this string text)
        {
            return text?.Replace("\\n", "\n").Replace("\\t", "\t");
        }

        public static string FormatDate(DateTime date)
        {
            // DateTime.MinValue stands for no date and gives an empty string. ToLocalTime treats
            // an Unspecified kind as UTC. "g" is the culture's short date and time.
            return date == DateTime.MinValue ? string.Empty : date.ToLocalTime().ToString("g");
        }

        public static int ConvertDpToPixels(View view, float dp)
        {
            // The +0.5 rounds to the nearest pixel: 3 dp at density 1.5 gives 4.5, then 5.0, then
            // 5.
            return (int)(dp * view.Resources.DisplayMetrics.Density + 0.5f);
        }

        public static void GoToPlayStore(Activity activity)
        {
            // StartActivity throws when no installed app handles the market scheme.
            activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + activity.PackageName)));
        }

        public static string AttachmentAvailability(DB_Attachment attachment)
        {
            // Null means the encrypted local file exists. Otherwise the missing-attachment message
            // is returned.
            return SdCardHelper.LocalEncryptedFileExist(attachment) ? null : AppResources.Msg_Attachment_local_missing;
        }
    }
}
