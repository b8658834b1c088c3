/*
 * Button that, when clicked, opens the shared CommonActivity in its "PayCode" mode; its iControl
 * change hooks do nothing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
using static TalreVio.HttpRequest;

namespace TalreVio.Control
{
    class iPayCode : iButton, iControl
    {
        private Context _c;
        private FieldSettings _fs;
        public string Value { get; set; }
        public void ChangeBy() { }

        public void SetChangeBy(bool enable = true) { }
        public FieldSettings Field { get { return _fs; } }
        public iPayCode(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;
            _c = context;
            Text = fs.Name;
            Click += iPayCode_Click;
        }
        private void iPayCode_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(_c, typeof(CommonActivity));
            intent.PutExtra("Type", "PayCode");
            // The field settings reach the activity through the static Common.Temp, which is set
            // before the activity starts.
            Common.Temp = _fs;
            _c.StartActivity(intent);
        }
    }
}
