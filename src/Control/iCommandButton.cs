/*
 * Provides a button that runs the command described by its field settings when clicked, using the
 * field name as its label.
 */
using System;
using Android.Content;

namespace TalreVio.Control
{
    class iCommandButton : iButton, iControl
    {
        FieldSettings _fs;
        public string Value { get; set; }
        public void ChangeBy() { }
        public void SetChangeBy(bool enable = true) { }

        public FieldSettings Field
        {
            get
            {
                return _fs;
            }
        }

        public iCommandButton(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;

            Text = fs.Name;
            Click += iCommandButton_Click;
        }

        private void iCommandButton_Click(object sender, EventArgs e)
        {
            // Hands the whole FieldSettings and the current Context to Command.Event.
            Command.Event(_fs, Context);
        }
    }
}
