/*
 * Read-only text field that opens CustSelectorDialog on click or on gaining focus. The dialog
 * writes the chosen customer's number into Value and its name into Text. When SetChangeBy enabled
 * it, each dialog's Submit also calls ChangeByDatas on the field settings.
 */
using Android.Content;
using Android.Graphics;
using Android.Views.InputMethods;
using Android.Widget;
using TalreVio.Control;
using System;

namespace TalreVio.Control
{
    class iCustSelector : EditText, iControl
    {
        private FieldSettings _fs;

        bool _change;

        public string Value
        {
            get;
            set;
        }
        public FieldSettings Field
        {
            get
            {
                return _fs;
            }
        }

        public iCustSelector(Context context, FieldSettings fs)
            : base(context)
        {
            _fs = fs;
            // InputTypes.Null keeps the soft keyboard from editing the text, so the dialog is the
            // way to set it.
            this.InputType = Android.Text.InputTypes.Null;
            this.SetSingleLine();
            this.Click += new EventHandler(iCustSelector_Click);
            this.FocusChange += new EventHandler<Android.Views.View.FocusChangeEventArgs>(iCustSelector_FocusChange);

            if (fs.Color.Length > 1 && !string.IsNullOrEmpty(fs.Color[1]))
            {
                // The settings colour is hex without alpha, and prefixing FF makes it opaque. For
                // example, 336699 becomes 0xFF336699.
                this.SetTextColor(new Color(Convert.ToInt32("FF" + fs.Color[1], 16)));
            }
        }

        void iCustSelector_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (!this.IsFocused)
            {
                return;
            }
            ShowDialog();
        }

        void iCustSelector_Click(object sender, EventArgs e)
        {
            ShowDialog();
        }

        private void ShowDialog() {
            CustSelectorDialog d = new CustSelectorDialog(this.Context, this);
            if (_change)
            {
                d.Submit += (s2, e2) =>
                {
                    _fs.ChangeByDatas();
                };
            }
            d.Show();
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
