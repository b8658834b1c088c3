// Stand-in for Android.Widget text and simple views (Mono.Android): TextView, EditText, Button, CheckBox, ImageView, ProgressBar.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string _text = string.Empty;
        internal Color? TextColor;

        public TextView(Context context) : base(context)
        {
        }

        /// <summary>
        /// The attribute set is ignored here, so XML attributes are not applied; Android's TextView
        /// reads text, size, colour and the rest from it. The other constructors that take attrs
        /// ignore it too.
        /// </summary>
        public TextView(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        // Setting the text fires AfterTextChanged, as Android's text watchers do.
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs(new Android.Text.Editable(_text)));
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get { return new Java.Lang.String(_text); }
            set { Text = value?.ToString(); }
        }

        public string Hint { get; set; }
        public float TextSize { get; set; } = 14f;
        public GravityFlags Gravity { get; set; }
        public Typeface Typeface { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        public Android.Text.Method.IKeyListener KeyListener { get; set; }
        public bool SingleLine { get; private set; }

        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public void SetSingleLine()
        {
            SingleLine = true;
        }

        public void SetSingleLine(bool singleLine)
        {
            SingleLine = singleLine;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Android, which makes the view exactly that many lines
        /// tall.
        /// </summary>
        public void SetLines(int lines)
        {
        }

        /// <summary>
        /// Does nothing in this stub, unlike Android, which caps the height at that many lines.
        /// </summary>
        public void SetMaxLines(int maxLines)
        {
        }

        /// <summary>
        /// Only the minimum height is set here, unlike Android's setHeight, which makes the view
        /// exactly that tall.
        /// </summary>
        public void SetHeight(int pixels)
        {
            SetMinimumHeight(pixels);
        }

        public void SetMinHeight(int minHeight)
        {
            SetMinimumHeight(minHeight);
        }

        /// <summary>
        /// Only the minimum width is set here, unlike Android's setWidth, which makes the view
        /// exactly that wide.
        /// </summary>
        public void SetWidth(int pixels)
        {
            SetMinimumWidth(pixels);
        }

        /// <summary>
        /// The style argument is ignored here; Android applies it, faking bold or italic when the
        /// typeface lacks them.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
        }

        /// <summary>
        /// The buffer type is ignored; the text is always stored as a plain string.
        /// </summary>
        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            Text = text?.ToString();
        }

        public void SetText(int resid, BufferType type)
        {
            Text = Context.GetString(resid);
        }

        public void SetText(int resid)
        {
            Text = Context.GetString(resid);
        }

        public void Append(string text)
        {
            Text = _text + text;
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        // base of Android.Text.AfterTextChangedEventArgs, so the name also binds inside TextView subclasses
        public class AfterTextChangedEventArgs : EventArgs
        {
            public AfterTextChangedEventArgs(Android.Text.IEditable editable)
            {
                Editable = editable;
            }

            public Android.Text.IEditable Editable { get; private set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            FocusableInTouchMode = true;
            Clickable = true;
        }

        public EditText(Context context, Android.Util.IAttributeSet attrs) : this(context)
        {
        }

        /// <summary>
        /// Does nothing here, whereas Android moves the cursor and throws for an index beyond the
        /// text.
        /// </summary>
        public void SetSelection(int index)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Focusable = true;
            Clickable = true;
        }

        public Button(Context context, Android.Util.IAttributeSet attrs) : this(context)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        bool _checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void Toggle()
        {
            Checked = !Checked;
        }

        // A tap toggles, then clicks (Android's CompoundButton.performClick).
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; private set; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        // stand-in: what the view shows ("resource:name", "file:path", "bitmap WxH", "uri:...")
        public string Source { get; set; }

        public void SetImageBitmap(Bitmap bm)
        {
            Source = bm == null ? null : "bitmap " + bm.Width + "x" + bm.Height;
        }

        public void SetImageResource(int resId)
        {
            Source = resId == 0 ? null : "resource:" + (Android.Host.Phone.ResourceName(resId) ?? resId.ToString());
        }

        public void SetImageURI(Android.Net.Uri uri)
        {
            if (uri == null)
                Source = null;
            else if (uri.Scheme == "file")
                Source = "file:" + uri.Path;
            else
                Source = "uri:" + uri;
        }

        public void SetImageDrawable(Drawable drawable)
        {
            Source = drawable == null ? null : "drawable";
        }

        /// <summary>
        /// Scale type and view bounds are not kept in this stub, so they change nothing about what
        /// Source reports.
        /// </summary>
        public void SetScaleType(ScaleType scaleType)
        {
        }

        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            readonly string _name;

            ScaleType(string name)
            {
                _name = name;
            }

            public static readonly ScaleType Center = new ScaleType("CENTER");
            public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
            public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");
            public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
            public static readonly ScaleType FitXy = new ScaleType("FIT_XY");
            public static readonly ScaleType Matrix = new ScaleType("MATRIX");

            public override string ToString()
            {
                return _name;
            }
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
            Focusable = true;
            Clickable = true;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        public ProgressBar(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context)
        {
            Indeterminate = defStyleAttr != Android.Resource.Attribute.ProgressBarStyleHorizontal;
        }

        public int Max { get; set; } = 100;
        public int Progress { get; set; }
        public bool Indeterminate { get; set; } = true;
    }
}
