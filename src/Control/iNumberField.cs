/*
 * Numeric entry box that accepts only digits and dots, tidies stray dots when focus leaves, and
 * notifies dependent fields of changes. SetChangeBy picks one of two modes from the field's Event
 * setting. One mode acts on every keystroke while focused; the other acts once on blur after an
 * edit. Writes to Value go through Text but clear the edit flag, so changes made from code do not
 * count as user edits.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Graphics;


namespace TalreVio.Control
{
    class iNumberField : EditText, iControl
    {
        private FieldSettings _fs;
        private bool _change;
        public string Value
        {
            get { return Text; }
            set
            {
                Text = value;
                // The Text assignment above raises AfterTextChanged, which may set _change;
                // clearing it here keeps a write from code from triggering the blur refresh.
                _change = false;
            }
        }

        public FieldSettings Field { get { return _fs; } }

        public iNumberField(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;
            this.InputType = InputTypes.NumberFlagDecimal;
            this.KeyListener = DigitsKeyListener.GetInstance("0123456789.");
            this.FocusChange += iNumberField_FocusChange;
            if (fs.Color.Length > 1 && !string.IsNullOrEmpty(fs.Color[1]))
            {
                this.SetTextColor(new Android.Graphics.Color(Convert.ToInt32("FF" + fs.Color[1], 16)));
            }
            Field.Verify.Verify(this);
        }

        void iNumberField_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if (!this.IsFocused)
            {
                // Removes one leading and one trailing dot when focus leaves, so ".5." ends up as
                // "5".
                if (Text.StartsWith("."))
                {
                    Text = Text.Substring(1);
                }
                if (Text.EndsWith("."))
                {
                    Text = Text.Remove(Text.Length - 1);
                }
            }
        }

        public void ChangeBy()
        {

        }

        public void SetChangeBy(bool enable = true)
        {
            if (Field.Event == MobileEvent.KeyDown)
            {
                this.AfterTextChanged += INumberField_AfterTextChanged;
            }
            else
            {
                this.FocusChange += iNumberField_FocusChange2;
                this.AfterTextChanged += iNumberField_AfterTextChanged;
            }
        }

        void INumberField_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // Changes made while another view holds focus are ignored. Only typing in this box
            // refreshes dependent data and fires the field's command event.
            if (this.FindFocus() != this)
            {
                return;
            }
            _fs.ChangeByDatas();
            Command.Event(_fs, null);
        }

        void iNumberField_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            _change = true;
        }

        void iNumberField_FocusChange2(object sender, FocusChangeEventArgs e)
        {
            // Runs only after a user edit, and only once focus has actually left; this path calls
            // ChangeByDatas and nothing else.
            if (!_change || this.IsFocused)
            {
                return;
            }
            _fs.ChangeByDatas();
            _change = false;
        }
    }
}
