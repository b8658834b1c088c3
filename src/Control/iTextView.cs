/*
 * Shows a field's value as black text in a framed view, with the text colour optionally overridden
 * from the field settings.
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
    public class iTextView : TextView, iControl
    {
        private string _Value = null;

        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;

                // Text takes the value only while it is empty; later sets update Value but leave
                // the shown text unchanged.
                if (string.IsNullOrEmpty(this.Text))
                    this.Text = _Value;
            }
        }

        private FieldSettings _fs;
        public FieldSettings Field
        {
            get { return _fs; }
        }

        public iTextView(Android.Content.Context context, FieldSettings fs)
            : base(context)
        {
            _fs = fs;
            this.SetTextColor(Android.Graphics.Color.Black);
            this.SetBackgroundResource(Resource.Drawable.frame_controls);
            // Applied after the default black, so a configured colour wins.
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


        }
        #endregion
    }
}
