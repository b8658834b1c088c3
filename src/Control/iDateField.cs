/*
 * Read-only text field that holds a nullable date, picked through DatePickerDialog on click or on
 * gaining focus. Date keeps the value and renders Text with the field's Format or
 * Settings.DateFormat, shifted to the ROC year when IsTwDate is set. Value is the stored string
 * form and parses incoming strings back into Date. A picked date notifies dependent fields through
 * ChangeByDatas when SetChangeBy enabled it.
 */
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views.InputMethods;
using Android.Widget;
using TalreVio.Control;
using System;
using System.Globalization;

namespace TalreVio.Control
{
    class iDateField : EditText, iControl
    {
        DateTime? _Date;

        FieldSettings _fs;

        /// <summary>
        /// 是否民国年
        /// </summary>
        public bool IsTwDate;

        bool _change;

        public DateTime? Date
        {
            get
            {
                return _Date;
            }
            set
            {
                _Date = value;
                if (!_Date.HasValue)
                {
                    Text = string.Empty;
                }
                else
                {
                    string format = string.IsNullOrWhiteSpace(_fs.Format) ? Settings.DateFormat : _fs.Format;
                    if (IsTwDate)
                    {
                        // Only the yyyy, MM and dd tokens are replaced. The year is 1911 less and
                        // not zero-padded, so year 1911+n shows as n.
                        DateTime dt = _Date.Value.AddYears(-1911);
                        Text = format.Replace("yyyy", dt.Year.ToString()).Replace("MM", dt.ToString("MM")).Replace("dd", dt.ToString("dd"));
                    }
                    else
                    {
                        Text = _Date.Value.ToString(format);
                    }
                }
            }
        }

        public string Value
        {
            get
            {
                if (!Date.HasValue)
                {
                    return string.Empty;
                }
                // The compact yyyyMMdd form is used when dates are saved as strings, for
                // DateField2, or whenever a custom Format is set. Otherwise slashes separate the
                // parts.
                if (Settings.IsSaveDateString || _fs.ControlType==ControlType.DateField2 || !string.IsNullOrWhiteSpace(_fs.Format))
                {
                    return Date.Value.ToString("yyyyMMdd");
                }
                else
                {
                    return Date.Value.ToString("yyyy/MM/dd");
                }
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Date = null;
                }
                else
                {
                    DateTime t;
                    // Eight characters are parsed strictly as yyyyMMdd, and anything else goes to
                    // DateTime.TryParse with the current culture. A string that fails to parse
                    // leaves Date unchanged.
                    if (value.Length == 8)
                    {
                        if (DateTime.TryParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
                        {
                            Date = t;
                        }
                    }
                    else if (DateTime.TryParse(value, out t))
                    {
                        Date = t;
                    }
                }
            }
        }

        public FieldSettings Field
        {
            get
            {
                return _fs;
            }
        }
        
        public iDateField(Context context, FieldSettings fs) :
            base(context)
        {
            _fs = fs;
            this.InputType = Android.Text.InputTypes.Null;
            this.SetSingleLine();
            this.FocusChange += new EventHandler<Android.Views.View.FocusChangeEventArgs>(iDateField_FocusChange);
            this.Click += new EventHandler(iDateField_Click);

            if (fs.Color.Length > 1 && !string.IsNullOrEmpty(fs.Color[1]))
            {
                this.SetTextColor(new Android.Graphics.Color(Convert.ToInt32("FF" + fs.Color[1], 16)));
            }

            // Registers focus-based server verification. The verifier compares Value, the stored
            // form, not the displayed Text.
            Field.Verify.Verify(this);
        }

        void iDateField_Click(object sender, EventArgs e)
        {
            ShowDatePickerDialog(sender);
        }

        void iDateField_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (!this.IsFocused)
            {
                return;
            }
            ShowDatePickerDialog(sender);
        }

        private void ShowDatePickerDialog(object sender)
        {
            DateTime t = DateTime.Now;
            if (Date.HasValue)
            {
                t = Date.Value;
            }
            // DatePickerDialog months are zero-based, so month 1 becomes 0. With no Date, the
            // picker opens on today.
            DatePickerDialog picker = new DatePickerDialog(base.Context, OnDateSet, t.Year, t.Month - 1, t.Day);
            picker.Show();
        }

        void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // Setting Date redraws Text before dependent fields are notified.
            Date = e.Date;
            if (_change)
            {
                _fs.ChangeByDatas(); 
            }

        }

        #region iControl 成员

        public void ChangeBy()
        {
        }

        public void SetChangeBy(bool enable = true)
        {
            _change = enable;
        }

        #endregion
    }
}
