/*
 * Keeps one progress dialog at a time in static fields and offers show, update and hide for it.
 * ShowMessageDialog builds a dialog for the given context and records that context and the
 * cancelable flag. SetMessageInMessageDialog uses both later: when a cancelable update reaches a
 * non-cancelable dialog, it rebuilds the dialog with a Cancel button that cancels the server-info
 * repository request. LoadingPhase only records the context and returns _current2 as stored.
 */
using Android.App;
using Android.Content;
using Briteria.BusinessLogic;
using Briteria.DataBuffer;

namespace Briteria.Resources
{
    public static class PresentationManager
    {
        /// <summary>
        /// Most recent dialog; each ShowMessageDialog replaces this reference with a new one.
        /// </summary>
        private static ProgressDialog _current = null;
        private static Android.App.Dialog _current2 = null;

        /// <summary>
        /// Whether the current dialog carries a Cancel button.
        /// </summary>
        private static bool isCancelable = false;
        private static Context _ctx = null;

        public static ProgressDialog ShowMessageDialog(Context ctx, string title, string message, bool _isCancelable = false, Common.HidePopup handler = null)
        {
            _current = new ProgressDialog(ctx);
            _ctx = ctx;
            // The dialog never closes through the back button. A Cancel button is added only when
            // _isCancelable is true and a handler is given.
            _current.SetCancelable(false);
            _current.SetTitle(title);
            _current.SetMessage(message);
            isCancelable = _isCancelable;

            if (isCancelable && handler != null)
            {
                _current.SetButton("Cancel", (a, b) => { handler(); });
            }

            _current.Show();

            return _current;
        }

        public static Dialog LoadingPhase(Context ctx, string title, string message, string DocListFilePATH, string DocCacheFilePATH, Common.HidePopup HideLoadingPopup)
        {
            _ctx = ctx;

            return _current2;
        }

        /// <summary>
        /// Allows to change the messaage content of an already displayed dialog.
        /// </summary>
        /// <param name="title">Allows to change the title of the dialog</param>
        /// <param name="message">Allows to change the message content of the dialog</param>
        public static void SetMessageInMessageDialog(string title, string message, int? percentageCompletion, bool _isCancelable = true)
        {
            // Example: ShowMessageDialog with its default false, then this call with its default
            // true, rebuilds the dialog with a Cancel button. Later calls skip the rebuild because
            // isCancelable is now true.
            if (_isCancelable && !isCancelable)
            {

                _current.Hide();
                _current.Dispose();

                _current = new ProgressDialog(_ctx);
                _current.SetCancelable(false);
                _current.SetTitle(title);
                _current.SetMessage(message);
                isCancelable = _isCancelable;
                _current.SetButton("Cancel", (a, b) => { RepoManager.ServiceInfoFromServerRepository.CancelRequest(); });

                _current.Show();
            }

            if (_current != null)
            {
                _current.SetMessage(message);
                // Example: title "Loading" and 40 give "Loading 40 %"; a null percentage gives
                // "Loading  %".
                _current.SetTitle(title + " " + percentageCompletion + " %");
            }
        }

        /// <summary>
        /// Just close (Hide) the message dialog
        /// </summary>
        public static void HideMessageDialog()
        {
            // Hiding keeps both dialog objects, so later SetMessageInMessageDialog calls still
            // update the hidden _current.
            if (_current != null)
            {
                _current.Hide();
            }

            if (_current2 != null)
            {
                _current2.Hide();
            }
        }

    }
}
