/*
 * Single-line text entry bound to a field setting, with an optional barcode look and switchable
 * change notification. SetChangeBy(true) subscribes either a per-keystroke handler or a
 * mark-then-blur pair, chosen by Field.Event. SetChangeBy(false) removes the pair chosen the same
 * way, so both calls need the same Event setting. Either path ends by refreshing dependent data
 * and firing the field's command event.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace TalreVio.Control
{
    public class iTextBox : EditText, iControl
    {
        private FieldSettings _fs;
        private bool _change;
        public string Value
        {
            get { return Text; }
            set
            {
                Text = value;
                // Clears the flag that the AfterTextChanged raised by the line above may set, so
                // assigning Value does not trigger the blur refresh.
                _change = false;
            }
        }

        public FieldSettings Field { get { return _fs; } }

        public iTextBox(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;
            this.SetSingleLine();
            if (fs.Color.Length > 1 && !string.IsNullOrEmpty(fs.Color[1]))
            {
                this.SetTextColor(new Android.Graphics.Color(Convert.ToInt32("FF" + fs.Color[1], 16)));
            }
            if (_fs.Mode == "Barcode")
            {
                // In Barcode mode the text is drawn with a typeface loaded from the app's assets,
                // on a transparent background.
                this.Typeface = Typeface.CreateFromAsset(context.Assets, "fonts/IDAutomationHC39M_0.ttf");
                this.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
            Field.Verify.Verify(this);
        }

        public void ChangeBy() { }

        public void SetChangeBy(bool enable = true)
        {
            try
            {
                if (enable)
                {
                    if (Field.Event == MobileEvent.KeyDown)
                    {
                        this.AfterTextChanged += ITextBox_AfterTextChanged;
                    }
                    else
                    {
                        this.FocusChange += iTextBox_FocusChange;
                        this.AfterTextChanged += iTextBox_AfterTextChanged;
                    }
                }
                else
                {
                    if (Field.Event == MobileEvent.KeyDown)
                    {
                        this.AfterTextChanged -= ITextBox_AfterTextChanged;
                    }
                    else
                    {
                        this.FocusChange -= iTextBox_FocusChange;
                        this.AfterTextChanged -= iTextBox_AfterTextChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        void ITextBox_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // Ignores text changes made while this box is not the focused view, such as Value
            // assignments from code.
            if (this.FindFocus() != this)
            {
                return;
            }
            _fs.ChangeByDatas();
            Command.Event(_fs, null);
        }

        void iTextBox_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            _change = true;
        }

        void iTextBox_FocusChange(object sender, FocusChangeEventArgs e)
        {
            // Acts only after an edit and once focus is gone; _change is then cleared, so the next
            // blur without an edit does nothing.
            if (!_change || this.IsFocused)
            {
                return;
            }
            _fs.ChangeByDatas();
            Command.Event(_fs, null);
            _change = false;
        }
    }
}
