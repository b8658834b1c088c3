/*
 * Provides a multi-line, top-left aligned text field whose minimum height comes from the field
 * settings. After SetChangeBy, a user edit followed by losing focus runs the field's
 * dependent-data update once.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.Graphics;

namespace TalreVio.Control
{
    class iTextArea : EditText, iControl
    {
        private FieldSettings _fs;
        public string Value
        {
            get
            {
                return this.Text;
            }
            set
            {
                this.Text = value;
                // Reset after the assignment because setting Text fires the text-changed handler,
                // so a value set in code is not counted as a user edit.
                _change = false;
            }
        }

        public FieldSettings Field
        {
            get { return _fs; }
        }

        public iTextArea(Context context, FieldSettings fs)
            : base(context)
        {
            _fs = fs;
            this.SetMinHeight(fs.Height);
            this.Gravity = GravityFlags.Top | GravityFlags.Left;
            this.HorizontalScrollBarEnabled = false;
            // "FF" plus the hex RGB string from Color[1] gives an opaque ARGB value, so "336699"
            // becomes 0xFF336699.
            if (fs.Color.Length > 1 && !string.IsNullOrEmpty(fs.Color[1]))
                this.SetTextColor(new Android.Graphics.Color(Convert.ToInt32(
                    "FF" + fs.Color[1], 16)));
        }

        #region IControl 成員
        public void ChangeBy()
        {
        }

        public void SetChangeBy(bool enable = true)
        {
            this.FocusChange += iTextBox_FocusChange;
            this.AfterTextChanged += iTextBox_AfterTextChanged;
        }
        
        void iTextBox_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            _change = true;
        }

        void iTextBox_FocusChange(object sender, FocusChangeEventArgs e)
        {
            // Runs once per edit-then-leave; clearing the flag means leaving again without editing
            // does nothing.
            if (_change && !IsFocused)
            {
                _fs.ChangeByDatas();
                _change = false;
            }
        }
        private bool _change = false;
        #endregion
    }
}
