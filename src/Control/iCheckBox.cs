using System;
using Android.Content;
using Android.Widget;

namespace TalreVio.Control
{
    /// <summary>
    /// Yes/no field: the value is "Y" when checked and "N" when not ("1" and "true" also read as checked).
    /// </summary>
    public class iCheckBox : CheckBox, iControl
    {
        private FieldSettings _fs;
        private bool _loading;

        public string Value
        {
            get { return Checked ? "Y" : "N"; }
            set
            {
                _loading = true;
                Checked = value == "Y" || value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
                _loading = false;
            }
        }

        public FieldSettings Field { get { return _fs; } }

        public iCheckBox(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;
            Field.Verify.Verify(this);
        }

        public void ChangeBy() { }

        public void SetChangeBy(bool enable = true)
        {
            if (enable)
            {
                this.CheckedChange += iCheckBox_CheckedChange;
            }
            else
            {
                this.CheckedChange -= iCheckBox_CheckedChange;
            }
        }

        void iCheckBox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Values set by the form (Value) are not the person's change.
            if (_loading)
            {
                return;
            }
            _fs.ChangeByDatas();
            Command.Event(_fs, null);
        }
    }
}
