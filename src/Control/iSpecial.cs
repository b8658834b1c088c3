/*
 * Button labelled with the field's name. A click opens CommonActivity in MobileHtml mode on a
 * server page for this project, page and field. Value is plain storage, and the change hooks do
 * nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace TalreVio.Control
{
    public class iSpecial : Control.iButton, iControl
    {
        FieldSettings _fs;
        public string Value { get; set; }
        public void ChangeBy() { }
        public void SetChangeBy(bool enable = true) { }
        public FieldSettings Field { get { return _fs; } }

        public iSpecial(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;
            this.Text = fs.Name;
            this.Click += iSpecial_Click;
        }

        void iSpecial_Click(object sender, EventArgs e)
        {
            // The query values are inserted as they stand, without URL encoding.
            string request = string.Format("{0}/Special/Mobile/SelectorAndRun.aspx?ProID={1}&PageID={2}&Field={3}", HttpRequest.UrlLocal, Field.Parent.ProID, Field.PageID, Field.Field);
            var intent = new Intent(Context, typeof(CommonActivity));
            intent.PutExtra("Type", "MobileHtml");
            intent.PutExtra("Url", request);
            Context.StartActivity(intent);
        }


    }
}
