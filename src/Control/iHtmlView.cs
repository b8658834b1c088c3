/*
 * WebView control that shows a page chosen by its Value. That page is either a direct URL or a
 * server link built from the base URL in Mobile_Settings plus the program ID, page ID and the
 * current record's key fields. Setting Value loads at once. ChangeBy reloads using the key values
 * now in the controls rather than the stored record. Errors from either path are shown in a
 * message box and written to the console.
 */
using Android.Content;
using Android.Views;
using Android.Webkit;
using TalreVio.Control;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalreVio.Control
{
    class iHtmlView : WebView, iControl
    {
        private FieldSettings _fs;

        private string _Value;

        private string lu;
        
        public FieldSettings Field
        {
            get
            {
                return _fs;
            }
        }

        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                Load();
            }
        }
        
        public iHtmlView(Context context, FieldSettings fs)
            : base(context)
        {
            _fs = fs;

            // Fetched once per control: the first LinkUrl row plus a path with placeholders {0}
            // program ID, {1} escaped key condition and {2} page ID.
            lu = DBHelper.GetDataList("SELECT LinkUrl FROM Mobile_Settings")[0]["LinkUrl"] + "/MyWebs/Spec/Link.ashx?TYPE=Mobile_HtmlView&proid={0}&pageid={2}&keyvalues={1}";
            this.Settings.JavaScriptEnabled = true;
            this.SetMinimumHeight(50);
        }

        public void Load()
        {
            try
            {
                string url = string.Empty;
                // A case-insensitive direct: prefix of 7 characters is removed, so direct:abc
                // loads abc. A prefix with nothing after it gives an empty URL, and nothing loads.
                if (Value != null && Value.ToLower().StartsWith("direct:"))
                {
                    url = Value.Substring(7);
                }
                else if (!string.IsNullOrWhiteSpace(Value))
                {
                    url = Value;
                }
                else
                {
                    // Builds a condition from every key field of the current page, read from
                    // Common.CurrentPro.Data. For example, two keys give A='1' and B='x''y', which
                    // is then URI-escaped for the query string.
                    List<string> tj = new List<string>();
                    foreach (FieldSettings item in Common.CurrentPro.Fields[Common.CurrentPro.PageID].Values)
                    {
                        if (item.IsKey)
                        {
                            tj.Add(string.Format("{0}='{1}'", item.Field, Escape(Common.CurrentPro.Data[item.Field])));
                        }
                    }
                    url = string.Format(lu, Common.CurrentPro.ProID, Uri.EscapeDataString(string.Join(" and ", tj)), _fs.PageID);
                }

                if (string.IsNullOrWhiteSpace(url))
                {
                    return;
                }
                LoadUrl(url);
            }
            catch (Exception err)
            {
                MessageBox.Show(base.Context, string.Empty, err.Message);
                Console.WriteLine(err.ToString());
            }
        }

        #region iControl 成员

        public void ChangeBy()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Value))
                {
                    List<string> tj = new List<string>();
                    foreach (FieldSettings item in Common.CurrentPro.Fields[Common.CurrentPro.PageID].Values)
                    {
                        if (item.IsKey)
                        {
                            // Here key values come from each key field's control, so edits not yet
                            // stored in Data are included.
                            tj.Add(string.Format("{0}='{1}'", item.Field, Escape(item.Control.Value)));
                        }
                    }
                    LoadUrl(string.Format(lu, Common.CurrentPro.ProID, Uri.EscapeDataString(string.Join(" and ", tj)), _fs.PageID));
                }
                else
                {
                    LoadUrl(Value.ToLower().StartsWith("direct:") ? Value.Substring(7) : Value);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(base.Context, string.Empty, err.Message);
                Console.WriteLine(err.ToString());
            }
        }

        public void SetChangeBy(bool enable = true)
        {
        }

        private static string Escape(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        #endregion
    }
}
