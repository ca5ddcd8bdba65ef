// Stand-in for Android.Widget TextView, EditText, Button, CompoundButton/CheckBox/RadioButton, ImageView,
// ImageButton, ProgressBar and the small widgets (Mono.Android): text, hint, checked state and their events.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public class TextView : View
    {
        string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => _text;
            set
            {
                var old = _text;
                var text = value ?? "";
                BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, text.Length));
                _text = text;
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
                // Editable is always null here, whereas Android hands AfterTextChanged the edited
                // text.
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(null));
            }
        }

        public string Hint { get; set; }
        public virtual float TextSize { get; set; }
        public virtual GravityFlags Gravity { get; set; }
        public virtual InputTypes InputType { get; set; }
        public virtual PaintFlags PaintFlags { get; set; }
        public virtual int SelectionStart => _text.Length;
        public virtual int SelectionEnd => _text.Length;

        public void SetText(string text, BufferType type) => Text = text;
        public virtual int Length() => _text.Length;
        public virtual void SetAllCaps(bool allCaps) { }
        public virtual void SetFilters(IInputFilter[] filters) { }
        public virtual void SetHeight(int pixels) { }
        public virtual void SetWidth(int pixels) { }
        public virtual void SetLines(int lines) { }
        public virtual void SetSingleLine() { }
        public virtual void SetSingleLine(bool singleLine) { }
        public virtual void SetTextAppearance(Context context, int resId) { }
        public virtual void SetTextAppearance(int resId) { }
        public virtual void SetTextColor(Color color) { }
        /// <summary>
        /// The unit is ignored and the size is stored as given; Android converts it to pixels, so
        /// after SetTextSize(ComplexUnitType.Sp, 14) TextSize there is 14 times the scaled density
        /// but 14 here.
        /// </summary>
        public virtual void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style) { }

        internal void RaiseEditorAction(EditorActionEventArgs e) => EditorAction?.Invoke(this, e);

        public sealed class BufferType : Java.Lang.Object
        {
            public static BufferType Normal { get; } = new BufferType();
        }

        public class EditorActionEventArgs : EventArgs
        {
            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The index is ignored: SelectionStart and SelectionEnd always report the end of the text,
        /// whereas Android's EditText moves its cursor to the given index.
        /// </summary>
        public virtual void SetSelection(int index) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
        }
    }

    public abstract class CompoundButton : Button
    {
        bool _checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public virtual void SetButtonDrawable(int resId) { }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) => IsChecked = isChecked;
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>What the view shows: a resource id, a uri or a bitmap (for the screen listing).</summary>
        internal int ImageResource;
        internal string ImageSource;

        public virtual Drawable Drawable { get; private set; }
        /// <summary>
        /// Starts at 0, where Android's ImageView starts fully opaque at 255; the value is only
        /// stored.
        /// </summary>
        public virtual int ImageAlpha { get; set; }
        public virtual Matrix ImageMatrix { get; set; } = new Matrix();

        /// <summary>
        /// Drawable is left unchanged for a resource id or a uri, whereas Android loads the image
        /// into it.
        /// </summary>
        public virtual void SetImageResource(int resId) { ImageResource = resId; ImageSource = null; }
        public virtual void SetImageURI(Android.Net.Uri uri) { ImageResource = 0; ImageSource = uri?.ToString(); }
        public virtual void SetImageBitmap(Bitmap bm) { ImageResource = 0; ImageSource = bm == null ? null : "bitmap"; Drawable = bm == null ? null : new BitmapDrawable(bm); }
        public virtual void SetImageDrawable(Drawable drawable) { Drawable = drawable; ImageSource = drawable == null ? null : "drawable"; }
        public virtual void SetAdjustViewBounds(bool adjustViewBounds) { }
        public virtual void SetMaxHeight(int maxHeight) { }
        public virtual void SetMaxWidth(int maxWidth) { }
        public virtual void SetScaleType(ScaleType scaleType) { }
        public void SetColorFilter(Color color) { }
        protected virtual bool SetFrame(int l, int t, int r, int b) => true;

        public sealed class ScaleType : Java.Lang.Object
        {
            public static ScaleType FitCenter { get; } = new ScaleType();
            public static ScaleType Matrix { get; } = new ScaleType();
            public static ScaleType CenterCrop { get; } = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual bool Indeterminate { get; set; }
        /// <summary>
        /// Progress is stored as given; Android clamps it to the bar's range up to Max.
        /// </summary>
        public virtual int Progress { get; set; }
        public virtual int Max { get; set; } = 100;
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        Toast(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>
        /// The duration is not kept, unlike Android, which shows a Long toast longer than a Short
        /// one.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, ICharSequence text, ToastLength duration) => new Toast(text?.ToString());
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(Device.ResourceString(resId));

        public virtual void Show()
        {
            Device.ShowToast(Text);
        }
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) => Editable = editable;
        public IEditable Editable { get; }
    }

    public interface IEditable : ICharSequence
    {
    }

    public interface ISpanned : ICharSequence
    {
    }

    public interface IInputFilter
    {
        ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        NumberFlagDecimal = 8192,
        TextVariationPassword = 128
    }
}

namespace Android.Graphics
{
    public class Typeface : Java.Lang.Object
    {
        public static Typeface SansSerif { get; } = new Typeface();
        public static Typeface Serif { get; } = new Typeface();
        public static Typeface Default { get; } = new Typeface();
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    [Flags]
    public enum PaintFlags
    {
        UnderlineText = 8
    }
}
