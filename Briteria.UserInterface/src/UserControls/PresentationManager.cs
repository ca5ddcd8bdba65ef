/*
 * Shows, updates and hides one app-wide wait dialog. On API level 26 and up it uses an AlertDialog
 * with the UI_Loading view; below that it uses a ProgressDialog. ShowWaitDialog and HideWaitDialog
 * route to the matching private pair by the same API test, and UpdateMessage edits whichever
 * dialog that test selects. All state sits in static fields, so a new show replaces the previous
 * dialog of that kind rather than stacking a second one. SetMessageInMessageDialog works on the
 * ProgressDialog alone and relies on the context stored by an earlier show or LoadingPhase call.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using static Briteria.BusinessLogic.RepoManager;
using static Briteria.DataBuffer.Common;

namespace Briteria.UserInterface.UserControls
{
    public static class PresentationManager
    {
        /// <summary>
        /// Wait dialog for API 26 and up; it is disposed and replaced on each ShowAlertDialog call.
        /// </summary>
        private static AlertDialog _alertDialog;
        private static ProgressDialog _progressDialog;
        /// <summary>
        /// Released by HideMessageDialog together with the progress dialog, and returned by
        /// LoadingPhase.
        /// </summary>
        private static Dialog _current2;

        /// <summary>
        /// Whether the dialog last built offers a cancel button; SetMessageInMessageDialog compares
        /// against it to decide whether to rebuild.
        /// </summary>
        private static bool _isCancelable;
        /// <summary>
        /// Context of the last show or LoadingPhase call, reused when SetMessageInMessageDialog has
        /// to create a new ProgressDialog.
        /// </summary>
        private static Context _ctx;

        /// <summary>
        /// handler runs when the user taps cancel; it is attached only when isCancelable is true,
        /// so a handler passed with isCancelable false is ignored.
        /// </summary>
        public static void ShowWaitDialog(Context ctx, string title, string message, bool isCancelable = false, HidePopup handler = null)
        {
            if ((int) Build.VERSION.SdkInt >= 26)
            {
                ShowAlertDialog(ctx, title, message, isCancelable, handler);
            }
            else
            {
                ShowMessageDialog(ctx, title, message, isCancelable, handler);
            }
        }

        public static void HideWaitDialog()
        {
            if ((int) Build.VERSION.SdkInt >= 26)
            {
                HideAlertDialog();
            }
            else
            {
                HideMessageDialog();
            }
        }


        private static void ShowAlertDialog(Context ctx, string title, string message, bool isCancelable = false,
            HidePopup handler = null)
        {
            // Dismisses and disposes any previous alert first, so repeated calls never leave two
            // wait dialogs on screen.
            if (_alertDialog != null)
            {
                _alertDialog.Dismiss();
                _alertDialog.Dispose();
                _alertDialog = null;
            }

            var builder = new AlertDialog.Builder(ctx);
            // The back key never closes it whatever isCancelable says; the user's only way out is
            // the cancel button added below.
            builder.SetCancelable(false);
            builder.SetTitle(title);
            builder.SetMessage(message);
            var view = View.Inflate(ctx, Resource.Layout.UI_Loading, null);
            builder.SetView(view);

            _alertDialog = builder.Create();
            // The pattern test skips the text if the inflated layout has no TextView with that id.
            if (view.FindViewById(Resource.Id.waiting_wait) is TextView textViewWaitingWait) textViewWaitingWait.Text = AppResources.Msg_AlertDialog_please_wait;

            _ctx = ctx;
            _isCancelable = isCancelable;
            if (isCancelable && handler != null)
                _alertDialog.SetButton(AppResources.ButtonGeneric_cancel, delegate { handler(); });
            _alertDialog.Show();
        }

        /// <summary>
        /// Only dismisses; the instance stays in _alertDialog, so UpdateMessage can still reach it
        /// and the next ShowAlertDialog disposes it.
        /// </summary>
        private static void HideAlertDialog()
        {
            _alertDialog?.Dismiss();
        }

        private static ProgressDialog ShowMessageDialog(Context ctx, string title, string message,
            bool isCancelable = false, HidePopup handler = null)
        {
            if (_progressDialog != null)
            {
                _progressDialog.Hide();
                _progressDialog.Dispose();
                _progressDialog = null;
            }

            _progressDialog = new ProgressDialog(ctx);

            _ctx = ctx;
            _progressDialog.SetCancelable(false);
            _progressDialog.SetTitle(title);
            _progressDialog.SetMessage(message);
            _isCancelable = isCancelable;
            if (isCancelable && handler != null)
                _progressDialog.SetButton(AppResources.ButtonGeneric_cancel, delegate { handler(); });
            _progressDialog.Show();
            return _progressDialog;
        }

        /// <summary>
        /// Unlike HideAlertDialog this disposes and clears both the progress dialog and _current2,
        /// so a later UpdateMessage finds nothing and returns.
        /// </summary>
        private static void HideMessageDialog()
        {
            if (_progressDialog != null)
            {
                _progressDialog.Hide();
                _progressDialog.Dispose();
                _progressDialog = null;
            }

            if (_current2 != null)
            {
                _current2.Hide();
                _current2.Dispose();
                _current2 = null;
            }
        }

        /// <summary>
        /// A null or empty title or message leaves that part unchanged, so either can be updated
        /// alone; nothing happens if no dialog of the active kind exists.
        /// </summary>
        public static void UpdateMessage(string title, string message)
        {
            if ((int) Build.VERSION.SdkInt >= 26)
            {
                if (_alertDialog == null) return;
                if (!string.IsNullOrEmpty(title)) _alertDialog.SetTitle(title);
                if (!string.IsNullOrEmpty(message)) _alertDialog.SetMessage(message);
            }
            else
            {
                if (_progressDialog == null) return;
                if (!string.IsNullOrEmpty(title)) _progressDialog.SetTitle(title);
                if (!string.IsNullOrEmpty(message)) _progressDialog.SetMessage(message);
            }
        }

        public static Dialog LoadingPhase(Context ctx, string title, string message, string DocListFilePATH,
            string DocCacheFilePATH, HidePopup HideLoadingPopup)
        {
            _ctx = ctx;

            return _current2;
        }

        public static void
            SetMessageInMessageDialog(string title, string message, int? percentageCompletion, bool isCancelable = true)
        {
            // Rebuilds the progress dialog with a cancel button only when a cancelable dialog is
            // asked for while the current one has none; that button calls
            // ServiceInfoFromServerRepository.CancelRequest instead of a caller handler.
            if (isCancelable && !_isCancelable)
            {
                _progressDialog?.Dismiss();
                _progressDialog?.Dispose();
                _progressDialog = new ProgressDialog(_ctx);
                _progressDialog.SetCancelable(false);
                _progressDialog.SetTitle(title);
                _progressDialog.SetMessage(message);
                _isCancelable = isCancelable;
                _progressDialog.SetButton(AppResources.ButtonGeneric_cancel, delegate
                {
                    ServiceInfoFromServerRepository.CancelRequest();
                });
                _progressDialog.Show();
            }

            if (_progressDialog != null)
            {
                _progressDialog.SetMessage(message);
                // Appends the percentage to the title: title "Sync" with 40 gives "Sync 40 %", and
                // a null percentage gives "Sync  %".
                _progressDialog.SetTitle(title + " " + percentageCompletion + " %");
            }
        }
    }
}
