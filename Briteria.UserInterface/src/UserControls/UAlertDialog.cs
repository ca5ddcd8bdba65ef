/*
 * Wraps an Android AlertDialog that is built and shown as soon as the object is constructed. Each
 * constructor combines a message and/or title, an optional icon and up to three caller-supplied
 * Button objects. Each Button's Text labels one dialog button, and a tap forwards to that Button
 * through CallOnClick, so the click listener already set on it runs. Apart from the constructors,
 * the only public member is IsShowing, which reports whether the created dialog is currently
 * displayed.
 */
using Android.App;
using Android.Content;
using Android.Text;
using Android.Widget;

namespace Briteria.UserInterface.UserControls
{
    public class UAlertDialog
    {
        /// <summary>
        /// Set by every constructor right after Create, so it is non-null once construction
        /// finishes.
        /// </summary>
        private AlertDialog _alertDialog = null;
        /// <summary>
        /// Holds the builder each constructor fills before Create; nothing reads it after
        /// construction.
        /// </summary>
        private readonly AlertDialog.Builder _alertDialogBuilder;
        /// <summary>
        /// False before a dialog exists and again after it has been dismissed by a button, the back
        /// key or code.
        /// </summary>
        public bool IsShowing => _alertDialog != null && _alertDialog.IsShowing;

        /// <summary>
        /// isModalDialog goes straight to SetCancelable, so true lets the back key cancel the
        /// dialog and the default false keeps it open; this overload has only a message and no
        /// buttons.
        /// </summary>
        public UAlertDialog(Context context, string body, bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetMessage(body);
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// Takes body before title, the reverse of the overloads with buttons, so a call (ctx, a,
        /// b) puts a in the message and b in the title.
        /// </summary>
        public UAlertDialog(Context context, string body, string title, bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetMessage(body);
            _alertDialogBuilder.SetTitle(title);
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// The body's spans, such as bold or coloured ranges, are kept and shown as styled text in
        /// the message.
        /// </summary>
        public UAlertDialog(Context context, SpannableString body, bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetMessage(body);
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// Single-button form. The neutral label is copied from neutralButton.Text at build time,
        /// so later changes to that Button's text do not reach the dialog.
        /// </summary>
        public UAlertDialog(Context context, string title, string body, Button neutralButton,
            bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetTitle(title);
            _alertDialogBuilder.SetMessage(body);
            // Tapping the dialog button runs neutralButton's click listener via CallOnClick, and
            // then the AlertDialog dismisses itself, as builder buttons do.
            _alertDialogBuilder.SetNeutralButton(neutralButton.Text, delegate { neutralButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// rightButton fills the positive slot; the platform places negative and positive buttons
        /// by slot, not by argument order.
        /// </summary>
        public UAlertDialog(Context context, string title, string body, Button negativeButton, Button rightButton,
            bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetTitle(title);
            _alertDialogBuilder.SetMessage(body);
            _alertDialogBuilder.SetNegativeButton(negativeButton.Text, delegate { negativeButton.CallOnClick(); });
            _alertDialogBuilder.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// Three-button form: the negative, neutral and positive slots each forward to their own
        /// Button.
        /// </summary>
        public UAlertDialog(Context context, string title, string body, Button negativeButton, Button neutralButton,
            Button positiveButton, bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetTitle(title);
            _alertDialogBuilder.SetMessage(body);
            _alertDialogBuilder.SetNegativeButton(negativeButton.Text, delegate { negativeButton.CallOnClick(); });
            _alertDialogBuilder.SetNeutralButton(neutralButton.Text, delegate { neutralButton.CallOnClick(); });
            _alertDialogBuilder.SetPositiveButton(positiveButton.Text, delegate { positiveButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// iconImage is a drawable resource id passed to SetIcon; this overload shows a title with
        /// no message.
        /// </summary>
        public UAlertDialog(Context context, int iconImage, string title, Button neutralButton,
            bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetIcon(iconImage);
            _alertDialogBuilder.SetTitle(title);
            _alertDialogBuilder.SetNeutralButton(neutralButton.Text, delegate { neutralButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// Icon and title with a negative and a positive button and no message.
        /// </summary>
        public UAlertDialog(Context context, int iconImage, string title, Button negativeButton, Button positiveButton,
            bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetIcon(iconImage);
            _alertDialogBuilder.SetTitle(title);
            _alertDialogBuilder.SetNegativeButton(negativeButton.Text, delegate { negativeButton.CallOnClick(); });
            _alertDialogBuilder.SetPositiveButton(positiveButton.Text, delegate { positiveButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// Icon and title with all three button slots and no message.
        /// </summary>
        public UAlertDialog(Context context, int iconImage, string title, Button negativeButton, Button neutralButton,
            Button positiveButton, bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetIcon(iconImage);
            _alertDialogBuilder.SetTitle(title);
            _alertDialogBuilder.SetNegativeButton(negativeButton.Text, delegate { negativeButton.CallOnClick(); });
            _alertDialogBuilder.SetNeutralButton(neutralButton.Text, delegate { neutralButton.CallOnClick(); });
            _alertDialogBuilder.SetPositiveButton(positiveButton.Text, delegate { positiveButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// Message with one neutral button and no title.
        /// </summary>
        public UAlertDialog(Context context, string body, Button neutralButton, bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetMessage(body);
            _alertDialogBuilder.SetNeutralButton(neutralButton.Text, delegate { neutralButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// Message with negative and positive buttons and no title or icon.
        /// </summary>
        public UAlertDialog(Context context, string body, Button negativeButton, Button positiveButton,
            bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetMessage(body);
            _alertDialogBuilder.SetNegativeButton(negativeButton.Text, delegate { negativeButton.CallOnClick(); });
            _alertDialogBuilder.SetPositiveButton(positiveButton.Text, delegate { positiveButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// Message with all three buttons and no title or icon.
        /// </summary>
        public UAlertDialog(Context context, string body, Button negativeButton, Button neutralButton,
            Button positiveButton, bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetMessage(body);
            _alertDialogBuilder.SetNegativeButton(negativeButton.Text, delegate { negativeButton.CallOnClick(); });
            _alertDialogBuilder.SetNeutralButton(neutralButton.Text, delegate { neutralButton.CallOnClick(); });
            _alertDialogBuilder.SetPositiveButton(positiveButton.Text, delegate { positiveButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// Icon, title and message with one neutral button.
        /// </summary>
        public UAlertDialog(Context context, int iconImage, string title, string body, Button neutralButton,
            bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetIcon(iconImage);
            _alertDialogBuilder.SetTitle(title);
            _alertDialogBuilder.SetMessage(body);
            _alertDialogBuilder.SetNeutralButton(neutralButton.Text, delegate { neutralButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// Icon, title and message with negative and positive buttons.
        /// </summary>
        public UAlertDialog(Context context, int iconImage, string title, string body, Button negativeButton,
            Button positiveButton, bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetIcon(iconImage);
            _alertDialogBuilder.SetTitle(title);
            _alertDialogBuilder.SetMessage(body);
            _alertDialogBuilder.SetNegativeButton(negativeButton.Text, delegate { negativeButton.CallOnClick(); });
            _alertDialogBuilder.SetPositiveButton(positiveButton.Text, delegate { positiveButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            _alertDialog.Show();
        }

        /// <summary>
        /// The widest overload: icon, title, message and all three button slots.
        /// </summary>
        public UAlertDialog(Context context, int iconImage, string title, string body, Button negativeButton,
            Button neutralButton, Button positiveButton, bool isModalDialog = false)
        {
            _alertDialogBuilder = new AlertDialog.Builder(context);
            _alertDialogBuilder.SetCancelable(isModalDialog);
            _alertDialogBuilder.SetIcon(iconImage);
            _alertDialogBuilder.SetTitle(title);
            _alertDialogBuilder.SetMessage(body);
            _alertDialogBuilder.SetNegativeButton(negativeButton.Text, delegate { negativeButton.CallOnClick(); });
            _alertDialogBuilder.SetNeutralButton(neutralButton.Text, delegate { neutralButton.CallOnClick(); });
            _alertDialogBuilder.SetPositiveButton(positiveButton.Text, delegate { positiveButton.CallOnClick(); });
            _alertDialog = _alertDialogBuilder.Create();
            // Show runs inside the constructor, so construction must happen on the UI thread with
            // a context that can host a window, such as a running Activity.
            _alertDialog.Show();
        }
    }
}
