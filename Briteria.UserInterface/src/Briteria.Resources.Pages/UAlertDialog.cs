using Android.Content;
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Text;

namespace Briteria.Resources.Pages
{
    /// <summary>
    /// Every constructor builds and shows its dialog at once. Button texts are read at that moment,
    /// and a click forwards to the given Button's CallOnClick. Left maps to negative, centre to
    /// neutral, right to positive, and a single button to neutral.
    /// </summary>
    public class UAlertDialog
    {
        private AlertDialog.Builder alertDialog;
        /// <summary>
        /// Метод предназначен для перезаписи текста диалогового окна
        /// </summary>
        /// <param name="body">текст сообщения</param>
        /// <param name="singleButton">одна кнопка</param>
        public void ChangeText(string body, Button singleButton)
        {
            alertDialog = new AlertDialog.Builder(alertDialog.Context);
            alertDialog.SetMessage(body);
            alertDialog.SetNeutralButton(singleButton.Text, delegate { singleButton.CallOnClick(); });
            alertDialog.Show();
        }
        /// <summary>
        /// Метод предназначен для перезаписи текста диалогового окна
        /// </summary>
        /// <param name="body">текст сообщения</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        public void ChangeText(string body, Button leftButton, Button rightButton)
        {
            alertDialog = new AlertDialog.Builder(alertDialog.Context);
            alertDialog.SetMessage(body);
            alertDialog.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alertDialog.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alertDialog.Show();
        }
        /// <summary>
        /// Метод предназначен для перезаписи текста диалогового окна
        /// </summary>
        /// <param name="body">текст сообщения</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="centralButton">центральная кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        public void ChangeText(string body, Button leftButton, Button centralButton, Button rightButton)
        {
            alertDialog = new AlertDialog.Builder(alertDialog.Context);
            alertDialog.SetMessage(body);
            alertDialog.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alertDialog.SetNeutralButton(centralButton.Text, delegate { centralButton.CallOnClick(); });
            alertDialog.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alertDialog.Show();
        }
        /// <summary>
        /// Метод предназначен для перезаписи текста диалогового окна
        /// </summary>
        /// <param name="title">заголовок</param>
        /// <param name="body">текст сообщения</param>
        /// <param name="singleButton">одна кнопка</param>
        public void ChangeText(string title, string body, Button singleButton)
        {
            alertDialog = new AlertDialog.Builder(alertDialog.Context);
            alertDialog.SetTitle(title);
            alertDialog.SetMessage(body);
            alertDialog.SetNeutralButton(singleButton.Text, delegate { singleButton.CallOnClick(); });
            alertDialog.Show();
        }
        /// <summary>
        /// Метод предназначен для перезаписи текста диалогового окна
        /// </summary>
        /// <param name="title">заголовок</param>
        /// <param name="body">текст сообщения</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        public void ChangeText(string title, string body, Button leftButton, Button rightButton)
        {
            alertDialog = new AlertDialog.Builder(alertDialog.Context);
            alertDialog.SetTitle(title);
            alertDialog.SetMessage(body);
            alertDialog.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alertDialog.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alertDialog.Show();
        }
        /// <summary>
        /// Метод предназначен для перезаписи текста диалогового окна
        /// </summary>
        /// <param name="title">заголовок</param>
        /// <param name="body">текст сообщения</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="centralButton">центральная кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        public void ChangeText(string title, string body,
            Button leftButton, Button centralButton, Button rightButton)
        {
            alertDialog = new AlertDialog.Builder(alertDialog.Context);
            alertDialog.SetTitle(title);
            alertDialog.SetMessage(body);
            alertDialog.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alertDialog.SetNeutralButton(centralButton.Text, delegate { centralButton.CallOnClick(); });
            alertDialog.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alertDialog.Show();
        }
        /// <summary>
        /// Диалоговое окно с заданным текстом сообщения
        /// </summary>
        /// <param name="context">контекст активности</param>
        /// <param name="body">текст сообщения</param>
        /// <param name="isModalDialog">является ли окно модальным </param>
        public UAlertDialog(Context context, string body,
            bool isModalDialog = false)
        {
            // The field keeps this builder so the ChangeText methods can reuse its context.
            AlertDialog.Builder builder = alertDialog = new AlertDialog.Builder(context);
            // The dialog can be cancelled only when isModalDialog is true. With the default false
            // it stays open until code closes it.
            builder.SetCancelable(isModalDialog);
            builder.SetMessage(body);
            builder.Show();
        }
        /// <summary>
        /// Диалоговое окно с заданным заголовком и телом
        /// </summary>
        /// <param name="context">контекст активности</param>
        /// <param name="body">текст сообщения</param>
        /// <param name="title">заголовок сообщения</param>
        /// <param name="isModalDialog">является ли окно модальным</param>
        public UAlertDialog(Context context, string body, string title,
            bool isModalDialog = false)
        {
            AlertDialog.Builder builder = alertDialog = new AlertDialog.Builder(context);
            builder.SetCancelable(isModalDialog);
            builder.SetMessage(body);
            builder.SetTitle(title);
            builder.Show();
        }
        /// <summary>
        /// Диалоговое окно с заданным текстом сообщения
        /// </summary>
        /// <param name="context">контекст активности</param>
        /// <param name="body">текст сообщения</param>
        /// <param name="isModalDialog">является ли окно модальным</param>
        public UAlertDialog(Context context, SpannableString body,
            bool isModalDialog = false)
        {
            AlertDialog.Builder builder = alertDialog = new AlertDialog.Builder(context);
            builder.SetCancelable(isModalDialog);
            // A SpannableString keeps its styling spans in the message.
            builder.SetMessage(body);
            builder.Show();
        }
        /// <summary>
        /// Диалоговое окно с одной кнопкой
        /// </summary>
        /// <param name="context">контектс активности</param>
        /// <param name="title">заголовок</param>
        /// <param name="body">тело</param>
        /// <param name="singleButton">одна кнопка</param>
        /// <param name="isModalDialog">является ли окно модальным</param>
        public UAlertDialog(Context context, string title, string body,
            Button singleButton,
            bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            alert.SetCancelable(isModalDialog);
            alert.SetTitle(title);
            alert.SetMessage(body);
            // The handler calls singleButton.CallOnClick, so only listeners already set on that
            // Button run. The dialog closes on click as usual.
            alert.SetNeutralButton(singleButton.Text, delegate { singleButton.CallOnClick(); });
            alert.Show();
        }
        /// <summary>
        /// Диалоговое окно с двумя кнопками
        /// </summary>
        /// <param name="context">контекст активности</param>
        /// <param name="title">заголовок</param>
        /// <param name="body">тело</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        /// <param name="isModalDialog">является ли окно модальным</param>
        public UAlertDialog(Context context, string title, string body,
            Button leftButton, Button rightButton,
            bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            alert.SetCancelable(isModalDialog);
            alert.SetTitle(title);
            alert.SetMessage(body);
            alert.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alert.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alert.Show();
        }
        /// <summary>
        /// Диалоговое окно с тремя кнопками
        /// </summary>
        /// <param name="context">контекст активности</param>
        /// <param name="title">заголовок</param>
        /// <param name="body">тело</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="centralButton">центральная кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        /// <param name="isModalDialog">является ли окно модальным</param>
        public UAlertDialog(Context context, string title, string body,
            Button leftButton, Button centralButton, Button rightButton,
            bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            // With three buttons the order on screen is left negative, centre neutral, right
            // positive.
            alert.SetCancelable(isModalDialog);
            alert.SetTitle(title);
            alert.SetMessage(body);
            alert.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alert.SetNeutralButton(centralButton.Text, delegate { centralButton.CallOnClick(); });
            alert.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alert.Show();
        }
        /// <summary>
        /// Диалоговое окно с кнопкой
        /// </summary>
        /// <param name="context">текущий контекст</param>
        /// <param name="iconImage">ид-р картинки</param>
        /// <param name="title">заголовок</param>
        /// <param name="singleButton">одна кнопка</param>
        /// <param name="isModalDialog">является ли диалоговое окно модальным</param>
        public UAlertDialog(Context context, int iconImage, string title,
        Button singleButton, bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            alert.SetCancelable(isModalDialog);
            // iconImage is a resource id passed to SetIcon.
            alert.SetIcon(iconImage);
            alert.SetTitle(title);
            // This form has no message, only icon, title and button.
            alert.SetNeutralButton(singleButton.Text, delegate { singleButton.CallOnClick(); });
            alert.Show();
        }
        /// <summary>
        /// Диалоговое окно с двумя кнопками
        /// </summary>
        /// <param name="context">текущий контекст</param>
        /// <param name="iconImage">ид-р иконки</param>
        /// <param name="title">заголовок</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        /// <param name="isModalDialog">является ли диалоговое окно модальным</param>
        public UAlertDialog(Context context, int iconImage, string title,
        Button leftButton, Button rightButton, bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            alert.SetCancelable(isModalDialog);
            alert.SetIcon(iconImage);
            alert.SetTitle(title);
            alert.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alert.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alert.Show();
        }
        /// <summary>
        /// Диалоговое окно с тремя кнопками
        /// </summary>
        /// <param name="context">текущий контекст</param>
        /// <param name="iconImage">ид-р иконки</param>
        /// <param name="title">заголовок</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="centralButton">центральная кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        /// <param name="isModalDialog">является ли диалоговое окно модальным</param>
        public UAlertDialog(Context context, int iconImage, string title,
        Button leftButton, Button centralButton, Button rightButton,
        bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            alert.SetCancelable(isModalDialog);
            alert.SetIcon(iconImage);
            alert.SetTitle(title);
            alert.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alert.SetNeutralButton(centralButton.Text, delegate { centralButton.CallOnClick(); });
            alert.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alert.Show();
        }
        /// <summary>
        /// Диалоговое окно с телом и одной кнопкой
        /// </summary>
        /// <param name="context">текущий контекст</param>
        /// <param name="body">тело сообщения</param>
        /// <param name="singleButton">одна кнопка</param>
        /// <param name="isModalDialog">является ли диалоговое окно модальным</param>
        public UAlertDialog(Context context, string body,
            Button singleButton, bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            // The default false keeps the dialog open until a button is pressed.
            alert.SetCancelable(isModalDialog);
            alert.SetMessage(body);
            alert.SetNeutralButton(singleButton.Text, delegate { singleButton.CallOnClick(); });
            alert.Show();
        }
        /// <summary>
        /// Диалоговое окно с телом и 2 кнопками
        /// </summary>
        /// <param name="context">текущий контекст</param>
        /// <param name="body">тело сообщения</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        /// <param name="isModalDialog">является ли диалоговое окно модальным</param>
        public UAlertDialog(Context context, string body,
            Button leftButton, Button rightButton, bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            alert.SetCancelable(isModalDialog);
            alert.SetMessage(body);
            alert.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alert.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alert.Show();
        }
        /// <summary>
        /// Диалоговое окно с телом и 3 кнопками
        /// </summary>
        /// <param name="context">текущий контекст</param>
        /// <param name="body">тело сообщения</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="centralButton">центральная кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        /// <param name="isModalDialog">является ли диалоговое окно модальным</param>
        public UAlertDialog(Context context, string body,
            Button leftButton, Button centralButton, Button rightButton,
            bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            alert.SetCancelable(isModalDialog);
            alert.SetMessage(body);
            alert.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alert.SetNeutralButton(centralButton.Text, delegate { centralButton.CallOnClick(); });
            alert.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alert.Show();
        }
        /// <summary>
        /// Диалоговое окно с заголовком, телом, 1-ой кнопкой и иконкой
        /// </summary>
        /// <param name="context">текущий контекст</param>
        /// <param name="iconImage">ид-р иконки</param>
        /// <param name="title">заголовок</param>
        /// <param name="body">тело сообщения</param>
        /// <param name="singleButton">одна кнопка</param>
        /// <param name="isModalDialog">является ли диалоговое окно модальным</param>
        public UAlertDialog(Context context, int iconImage, string title,
            string body, Button singleButton, bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            alert.SetCancelable(isModalDialog);
            alert.SetIcon(iconImage);
            alert.SetTitle(title);
            alert.SetMessage(body);
            alert.SetNeutralButton(singleButton.Text, delegate { singleButton.CallOnClick(); });
            alert.Show();
        }
        /// <summary>
        /// Диалоговое окно с заголовком, телом, 2-мя кнопками и иконкой
        /// </summary>
        /// <param name="context">текущий контекст</param>
        /// <param name="iconImage">ид-р иконки</param>
        /// <param name="title">заголовок</param>
        /// <param name="body">тело сообщения</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        /// <param name="isModalDialog">является ли диалоговое окно модальным</param>
        public UAlertDialog(Context context, int iconImage, string title,
            string body, Button leftButton, Button rightButton,
            bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            alert.SetCancelable(isModalDialog);
            alert.SetIcon(iconImage);
            alert.SetTitle(title);
            alert.SetMessage(body);
            alert.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alert.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alert.Show();
        }
        /// <summary>
        /// Диалоговое окно с заголовком, телом, 3мя кнопками и иконкой
        /// </summary>
        /// <param name="context">текущий контекст</param>
        /// <param name="iconImage">ид-р иконки</param>
        /// <param name="title">заголовок</param>
        /// <param name="body">тело сообщения</param>
        /// <param name="leftButton">левая кнопка</param>
        /// <param name="centralButton">центральная кнопка</param>
        /// <param name="rightButton">правая кнопка</param>
        /// <param name="isModalDialog">является ли диалоговое окно модальным</param>
        public UAlertDialog(Context context, int iconImage, string title,
            string body, Button leftButton, Button centralButton,
            Button rightButton, bool isModalDialog = false)
        {
            AlertDialog.Builder alert = alertDialog = new AlertDialog.Builder(context);
            // As in the other constructors, cancelling is allowed only when isModalDialog is true.
            alert.SetCancelable(isModalDialog);
            alert.SetIcon(iconImage);
            alert.SetTitle(title);
            alert.SetMessage(body);
            alert.SetNegativeButton(leftButton.Text, delegate { leftButton.CallOnClick(); });
            alert.SetNeutralButton(centralButton.Text, delegate { centralButton.CallOnClick(); });
            alert.SetPositiveButton(rightButton.Text, delegate { rightButton.CallOnClick(); });
            alert.Show();
        }
    }
}
