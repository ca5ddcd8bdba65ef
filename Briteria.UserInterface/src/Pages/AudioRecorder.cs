using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Media;
using Briteria.UserInterface.UserControls;
using System.IO;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Records from the microphone into the folder passed in AudioRecorder_RecorderFolderPath. With
    /// AudioRecorder_PlayerOnly set, that extra is the file to play instead. A confirmed recording
    /// is returned as AudioRecorder_RecordedFilePath with Result.Ok.
    /// </summary>
    [Activity(Label = "AudioRecorder")]
    class AudioRecorder : UActivity
    {

        MediaRecorder _recorder;
        MediaPlayer _player;
        ImageView _start;
        Button _play;
        Button _okButton;
        Button _cancel;

        bool recording;

        string filePath = string.Empty;
        string ReturnedFilePath = string.Empty;

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)this.Application).CurrentActivity = this;
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.recordActivityLayout);

            FindViewById<ImageView>(Resource.Id.startRecordImage).SetImageResource(Resource.Drawable.Record);
            _start = FindViewById<ImageView>(Resource.Id.startRecordImage);
            _play = FindViewById<Button>(Resource.Id.playRecordButton);
            _okButton = FindViewById<Button>(Resource.Id.saveRecordButton);
            _cancel = FindViewById<Button>(Resource.Id.resetRecordButton);

            string path = Intent.GetStringExtra("AudioRecorder_RecorderFolderPath");
            // Setting both paths in player-only mode makes OnBack take the Ok branch and hand back
            // the same path.
            if (Intent.GetBooleanExtra("AudioRecorder_PlayerOnly", false))
                filePath = ReturnedFilePath = path; // FileManager.OpenAudio: a player of this recording

            _start.Click += delegate
            {

                if (recording)
                {
                    recording = false;
                    _play.Enabled = true;
                    _okButton.Enabled = true;
                    _cancel.Enabled = true;
                    FindViewById<ImageView>(Resource.Id.startRecordImage).SetImageResource(Resource.Drawable.Record);
                    // Reset after Stop returns the recorder to its initial state, so the next
                    // start can configure it again.
                    _recorder.Stop();
                    _recorder.Reset();
                }
                else
                {
                    recording = true;
                    _play.Enabled = false;
                    _okButton.Enabled = false;
                    _cancel.Enabled = false;
                    FindViewById<ImageView>(Resource.Id.startRecordImage).SetImageResource(Resource.Drawable.Record_over);
                    // MediaRecorder requires this order: source, format, encoder, output file,
                    // Prepare, Start. Any other order throws.
                    _recorder.SetAudioSource(AudioSource.Mic);
                    _recorder.SetOutputFormat(OutputFormat.ThreeGpp);
                    _recorder.SetAudioEncoder(AudioEncoder.AmrNb);

                    // Each start makes a new file named by local time to the second, so two starts
                    // within one second share a name.
                    filePath = System.IO.Path.Combine(path, "AudioRecord-" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".3gpp");
                    _recorder.SetOutputFile(filePath);
                    _recorder.Prepare();
                    _recorder.Start();
                }
            };

            _play.Click += delegate
            {
                _play.Enabled = false;
                // SetDataSource only works on an idle player. The Completion handler resets it and
                // re-enables this button, so playback can repeat.
                _player.SetDataSource(filePath);
                _player.Prepare();
                _player.Start();
            };

            _cancel.Click += delegate
            {
                if (filePath != null)
                    File.Delete(filePath);

                filePath = string.Empty;
                _play.Enabled = false;
                _okButton.Enabled = false;
                _cancel.Enabled = false;
                _start.Enabled = true;
            };

            _okButton.Click += delegate
            {
                // A non-empty ReturnedFilePath is what sends OnBack to the Ok branch instead of
                // the discard prompt.
                ReturnedFilePath = filePath;
                OnBack(string.Empty);
            };
        }

        public override void OnBack(string previousPage)
        {
            Button yesButton = new Button(this) { Text = "YES" };
            Button noButton = new Button(this) { Text = "NO" };

            yesButton.Click += async delegate {
                SetResult(Result.Canceled);
                Finish();
            };

            noButton.Click += async delegate {
                return;
            };

            // A recording that was not confirmed with OK asks first. Yes returns Canceled and No
            // leaves the screen open.
            if (!string.IsNullOrEmpty(filePath) && string.IsNullOrEmpty(ReturnedFilePath))
            {
                UAlertDialog dialog = new UAlertDialog(this, Resource.Drawable.icon, "Recorded audio will be discharged",
                    "Do you want to continue?", yesButton, noButton, false);
            }
            else if (!string.IsNullOrEmpty(filePath) && !string.IsNullOrEmpty(ReturnedFilePath))
            {
                Intent intent = new Intent(this, typeof(ActivityAttachments));
                intent.PutExtra("AudioRecorder_RecordedFilePath", ReturnedFilePath);
                intent.PutExtra("requestCode", 5);
                this.SetResult(Result.Ok, intent);
                Finish();
            }
            else
            {
                SetResult(Result.Canceled);
                Finish();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The recorder and player exist only between OnResume and OnPause. They are rebuilt on
            // every resume because OnPause releases them.
            _recorder = new MediaRecorder();
            _player = new MediaPlayer();
            _player.Completion += (sender, e) =>
            {
                _player.Reset();
                _play.Enabled = true;
            };
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Pausing mid-recording clears the flag and icon so the UI matches the recorder
            // released below.
            if (recording)
            {
                recording = false;
                _cancel.Enabled = true;
                FindViewById<ImageView>(Resource.Id.startRecordImage).SetImageResource(Resource.Drawable.Record);
            }
            // Release frees the native media resources before the managed wrappers are disposed
            // and dropped.
            _player.Release();
            _recorder.Release();
            _player.Dispose();
            _recorder.Dispose();
            _player = null;
            _recorder = null;
        }

        protected override int TopLayoutResourceId()
        {
            return 0;
        }
    }
}
