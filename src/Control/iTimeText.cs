/*
 * Provides an "HH:mm" time field changed only through a 24-hour TimePickerDialog, which opens on a
 * tap or on gaining focus. Picking a time writes the padded text and, once SetChangeBy has enabled
 * it, runs the field's dependent-data update.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace TalreVio.Control
{
    class iTimeText : EditText, iControl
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
            }
        }

        public FieldSettings Field
        {
            get { return _fs; }
        }

        public iTimeText(Context context, FieldSettings fs)
            : base(context)
        {
            _fs = fs;
            // A null input type keeps the keyboard away, so the picker is the only way to change
            // the text.
            this.InputType = Android.Text.InputTypes.Null;
            this.SetSingleLine();
            this.FocusChange += iTimeText_FocusChange;
            this.Click += iTimeText_Click;
            if (fs.Color.Length > 1 && !string.IsNullOrEmpty(fs.Color[1]))
                this.SetTextColor(new Android.Graphics.Color(Convert.ToInt32(
                    "FF" + fs.Color[1], 16)));
        }

        void iTimeText_Click(object sender, EventArgs e)
        {
            ShowTimePickerDialog(sender);
        }

        void iTimeText_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if (!IsFocused) return;
            ShowTimePickerDialog(sender);
        }

        void ShowTimePickerDialog(object sender)
        {
            int hour, miniute;
            // Existing text is read as hour:minute to seed the picker; an empty box starts at the
            // current time.
            if (Text != string.Empty)
            {
                var ts = Text.Split(':');
                hour = Convert.ToInt32(ts[0]);
                miniute = Convert.ToInt32(ts[1]);
            }
            else
            {
                var now = DateTime.Now;
                hour = now.Hour;
                miniute = now.Minute;
            }
            new TimePickerDialog(this.Context, OnTimeSet,
            hour, miniute, true).Show();
        }

        void OnTimeSet(object sender, Android.App.TimePickerDialog.TimeSetEventArgs e)
        {
            // Both parts are padded to two digits, so 9 and 5 give "09:05".
            this.Text = e.HourOfDay.ToString().PadLeft(2, '0') + ":"
                + e.Minute.ToString().PadLeft(2, '0');
            // Only picks made in the dialog trigger the update; setting Value in code does not.
            if (_change)
            {
                _fs.ChangeByDatas();
            }
        }

        #region IControl 成員
        public void ChangeBy()
        {
        }

        public void SetChangeBy(bool enable = true)
        {
            _change = enable;
        }
        #endregion
        private bool _change = false;
    }
}
