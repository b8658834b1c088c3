/*
 * Provides a button that uses face checks: in "FindSimilar" mode it looks up a matching person and
 * fills fields on the same page, otherwise it verifies a face and then runs the field's command. A
 * single Face instance created in the constructor serves every click.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace TalreVio.Control
{
    public class iFaceButton : iButton, iControl
    {
        FieldSettings _fs;
        Face _Face;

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

        public iFaceButton(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;

            Text = fs.Name;
            // The handler is chosen once here, so changing Mode later has no effect.
            if (_fs.Mode == "FindSimilar")
            {
                Click += FindSimilar;
            }
            else
            {
                Click += Verify;
            }
            _Face = new Face();
        }

        private void Verify(object sender, EventArgs e)
        {
            // Only a true result runs the command; false shows a retry message.
            _Face.Verify((r) => {
                if (r)
                {
                    Command.Event(_fs, Context);
                }
                else
                {
                    MessageBox.Show(Context, string.Empty, "驗證失敗,請重試!");
                }
            });
        }

        private void FindSimilar(object sender, EventArgs e)
        {
            _Face.FindSimilar((faceid) => {
                try
                {
                    // Only the first row of the server reply is used; an empty list throws and is
                    // caught below, where the person is told.
                    Dictionary<string, string> _json = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(HttpRequest.RequestMobileAspx("FaceSql", new string[] { "type", "userdatas", "faceid", faceid }))[0];

                    // Command["fields"] maps field ids on this page to column names in the reply;
                    // with {"txtA":"colA"} and a reply row {"colA":"X"}, the control of txtA gets
                    // Value "X".
                    Dictionary<string, string> setting = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(_fs.Command["fields"].ToString());
                    Dictionary<string, FieldSettings> fss = _fs.Parent.Fields[_fs.PageID];
                    foreach (string key in setting.Keys)
                    {
                        // Keys missing from the page or columns missing from the reply are
                        // skipped, and a failing assignment is logged without stopping the rest.
                        if (fss.ContainsKey(key) && (_json.ContainsKey(setting[key])))
                        {
                            try
                            {
                                fss[key].Control.Value = _json[setting[key]];
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    MessageBox.Show(Context, string.Empty, "沒有找到人臉數據,請重試!");
                }
            },
            () => {
                // The second callback shows the same no-face message as a failed lookup.
                MessageBox.Show(Context, string.Empty, "沒有找到人臉數據,請重試!");
            });
        }
    }
}
