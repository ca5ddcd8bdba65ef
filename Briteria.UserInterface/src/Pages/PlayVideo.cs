/*
 * Plays the video at the path given in the intent inside a VideoView with standard media controls,
 * locked to portrait. Back returns Canceled with the previous page and a slide-right transition.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Play Video", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class PlayVideo : UActivity
    {
        protected override int TopLayoutResourceId() => 0;

        public override void OnBack(string previousPage = null)
        {
            Intent data = new Intent();
            // An explicit target page takes precedence over the one passed in when the activity
            // was launched.
            if (previousPage != null)
            {
                data.PutExtra("PreviousPage", previousPage);
            }
            else
            {
            data.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
            }
            data.PutExtra("Transition", (int)UserInterface.Utils.GuiHelper.TransitionsEnum.SlideRight);
            SetResult(Android.App.Result.Canceled, data);
            Finish();
        }

        protected override async void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.play_video);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;//blocca la rotazione da landscape a portrait

            // With no path extra, this fallback text is handed to the player as the path.
            var path = Intent.GetStringExtra("path") ?? "Data not available";

            VideoView video = FindViewById<VideoView>(Resource.Id.videoView1);
            // The MediaController supplies the play, pause and seek bar that is attached to the
            // view.
            video.SetMediaController(new MediaController(this));
            video.SetVideoPath(path);
            video.RequestFocus();
            video.Start();
        }
    }
}
