/*
 * Shows a date string in a single-line edit box; Value keeps the raw string while the visible text
 * is a reformatted copy of it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace TalreVio.Control
{
    class iDateText : EditText, iControl
    {
        private string _Value;
        private FieldSettings _fs;
        public string Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                try
                {
                    // A value that Convert.ToDateTime accepts is shown as zero-padded
                    // year/month/day hours:minutes, and null or empty clears the text.
                    Text = string.IsNullOrEmpty(_Value) ? string.Empty : Convert.ToDateTime(_Value).ToString("yyyy/MM/dd HH:mm");
                }
                catch
                {
                    // A value that cannot be parsed is shown unchanged.
                    Text = _Value;
                }
            }
        }

        public FieldSettings Field { get { return _fs; } }

        public iDateText(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;
            this.SetSingleLine();
            if (fs.Color.Length > 1 && !string.IsNullOrEmpty(fs.Color[1]))
            {
                // Prefixing FF gives the six-digit hex color from the settings full opacity.
                this.SetTextColor(new Android.Graphics.Color(Convert.ToInt32("FF" + fs.Color[1], 16)));
            }
        }

        public void ChangeBy()
        {
        }

        public void SetChangeBy(bool enable = true)
        {
        }
    }
}
