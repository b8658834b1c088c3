/*
 * Runs the field's SqlScript through DBHelper.ExecuteScalar when the button is tapped, after
 * filling its @@field#x@@ tokens with the form's current values. Each value has its single quotes
 * doubled first, so it can sit inside a SQL string literal. The query runs on a worker thread
 * behind a progress dialog, and the result comes back to the UI thread through a Handler made at
 * click time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace TalreVio.Control
{
    /// <summary>
    /// Button that runs the field's SqlScript on the server, with @@field#x@@ tokens from the form
    /// (values quoted for SQL); a non-empty answer is shown as a message.
    /// </summary>
    class iSqlButton : iButton, iControl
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

        public iSqlButton(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;

            Text = fs.Name;
            Click += iSqlButton_Click;
        }

        private void iSqlButton_Click(object sender, EventArgs e)
        {
            // A null or blank script makes the button do nothing.
            if (string.IsNullOrWhiteSpace(_fs.SqlScript))
            {
                return;
            }
            // Without a parent form the tokens are filled from an empty dictionary.
            var datas = _fs.Parent != null ? _fs.Parent.GetFormDatas() : new Dictionary<string, string>();
            var sql = ProgramSettings.FormatFieldSign(_fs.SqlScript, datas.ToDictionary(p => p.Key, p => p.Value == null ? null : p.Value.Replace("'", "''")));
            var handler = new Handler();
            MessageBox.OpenProgress(Context);
            Common.Thread(() =>
            {
                var result = DBHelper.ExecuteScalar(sql);
                handler.Post(() =>
                {
                    MessageBox.CloseProgress();
                    // A null or blank result closes the progress dialog without showing anything.
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        MessageBox.Show(Context, string.Empty, result);
                    }
                });
            }, () => handler.Post(() => MessageBox.CloseProgress()));
        }
    }
}
