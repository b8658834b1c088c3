/*
 * Read-only phone number display: a horizontal row with a call button on the left and an
 * underlined text view holding Value filling the rest. Pressing the button starts a call to that
 * number, and any exception is shown in an error dialog.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Net.Mail;
using Android.Net;

namespace TalreVio.Control
{
    class iPhone : LinearLayout, iControl
    {
        private TextView tv;
        public string Value
        {
            get { return tv.Text; }
            set { tv.Text = value; }
        }
        private FieldSettings _fs;

        public void ChangeBy() { }
        public void SetChangeBy(bool enable = true) { }
        public FieldSettings Field { get { return _fs; } }

        public iPhone(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;
            this.Orientation = Orientation.Horizontal;
            tv = new TextView(context);
            // Width 0 with weight 1 makes the text view take all the space left after the button.
            var tvLayParam = new LayoutParams(0, ViewGroup.LayoutParams.WrapContent)
            {
                Weight = 1,
                Gravity = GravityFlags.CenterVertical,
            };
            tv.SetBackgroundResource(Resource.Drawable.underline);
            tv.TextSize = Settings.FontSize2;
            tv.LayoutParameters = tvLayParam;

            Button btn = new Button(context);
            btn.SetBackgroundResource(Resource.Drawable.phone);
            // The button is 30 dp wide, converted to pixels for this context, and as tall as the
            // row.
            btn.LayoutParameters = new LayoutParams(Common.Dip2px(context, 30), LayoutParams.MatchParent)
            {
                Gravity = GravityFlags.CenterVertical,
            };

            this.AddView(btn);
            this.AddView(tv);

            btn.Click += iPhone_Click;
        }

        void iPhone_Click(object sender, EventArgs e)
        {
            try
            {
                // ActionCall places the call directly instead of opening the dialer; an empty
                // Value still builds a bare "tel:" URI.
                var intent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + Value));
                Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(Context, ex, "Error:");
            }
        }
    }
}
