/*
 * Lookup field: an edit box that takes no typed input and instead opens a paged, searchable list
 * dialog. The rows come from the field's SQL script or, offline, from local data. The control
 * keeps the chosen key in _Value and shows a display text, which SetText resolves from offline
 * storage, cached project data or a background query. SelectorDialog loads pages into one list,
 * which SelectorListViewAdapter renders with a blank first row. A row tap writes key and text
 * straight into the iSelector and raises Submit, and SetChangeBy decides whether Submit refreshes
 * dependent fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Data;
using System.Threading;

namespace TalreVio.Control
{
    class iSelector : EditText, iControl
    {
        /// <summary>
        /// Public because SelectorDialog writes the chosen key here directly, bypassing the Value
        /// setter and so skipping its text lookup and command event.
        /// </summary>
        public string _Value;
        private bool _change;

        public string Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                // An empty value clears the text at once, and any other value goes to SetText,
                // which may finish later. The command event fires in both cases.
                if (string.IsNullOrEmpty(_Value))
                {
                    Text = string.Empty;
                }
                else
                {
                    SetText();
                }
                Command.Event(Field, null);
            }
        }

        public FieldSettings Field { get; set; }

        public iSelector(Context context, FieldSettings fs) : base(context)
        {
            Field = fs;
            // InputTypes.Null keeps the soft keyboard from editing the text, so a value can only
            // be chosen through the dialog.
            this.InputType = InputTypes.Null;
            this.SetSingleLine();
            this.Click += iSelector_Click;
            this.FocusChange += iSelector_FocusChange;
            if (fs.Color.Length > 1 && !string.IsNullOrEmpty(fs.Color[1]))
            {
                this.SetTextColor(new Android.Graphics.Color(Convert.ToInt32("FF" + fs.Color[1], 16)));
            }
        }

        void iSelector_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if (!this.IsFocused)
            {
                return;
            }
            var dialog = new SelectorDialog(Context, Field);
            // With change handling enabled, a confirmed choice refreshes the fields that depend on
            // this one.
            if (_change)
            {
                dialog.Submit += (object s2, EventArgs e2) =>
                {
                    Field.ChangeByDatas();
                };
            }
            dialog.Show();
        }

        void iSelector_Click(object sender, EventArgs e)
        {
            var dialog = new SelectorDialog(Context, Field);
            if (_change)
            {
                dialog.Submit += (object s2, EventArgs e2) =>
                {
                    Field.ChangeByDatas();
                };
            }
            dialog.Show();
        }

        public void ChangeBy()
        {
            // Clearing through Value fires the command event with a null value; the text is then
            // emptied explicitly.
            Value = null;
            Text = string.Empty;
        }

        public void SetChangeBy(bool enable = true)
        {
            // Read each time a dialog is created, so it applies only to dialogs opened after this
            // call.
            _change = enable;
        }

        public void SetText()
        {
            // Offline mode takes the display text from local storage and runs no query.
            if (OffLine.Check)
            {
                Text = OffLine.GetSelectorText(this.Field);
                return;
            }
            var pro = Common.CurrentPro;
            string fileName = Field.Field + "_text";
            // While the project is loading saved data whose stored key equals Value, the stored
            // "<field>_text" entry is reused instead of querying. A blank stored text falls
            // through to the lookup below.
            if (pro.LoadDataing && pro != null && pro.Data != null && pro.Data.ContainsKey(Field.Field) && pro.Data[Field.Field] == Value && pro.Data.ContainsKey(fileName) && !string.IsNullOrWhiteSpace(pro.Data[fileName]))
            {
                Text = pro.Data[fileName];
                return;
            }
            // Created on the calling thread, so callbacks posted from the background lambda run
            // there and may touch this view.
            Handler h = new Handler();
            Common.Thread(() =>
            {
                // For a script containing "from", matched case-insensitively, a statement is
                // requested through HttpRequest with type GetText for this project, page and
                // field. The reply is decrypted and its field signs are filled from the form data.
                if (Field.SqlScript.ToLower().IndexOf("from") != -1)
                {
                    string sql = HttpRequest.Request(HttpRequestMode.SplicingSql, new[] { "type", "GetText", "proid", pro.ProID, "pageid", Field.PageID, "field", Field.Field });
                    sql = ProgramSettings.FormatFieldSign(Common.Decrypt(sql, "DECRYPT_KEY_PLACEHOLDER"), pro.GetFormDatas());
                    var v = DBHelper.GetData(sql);
                    h.Post(() =>
                    {
                        // Falls back to showing the raw key when no row or no display column comes
                        // back.
                        this.Text = v != null && v.ContainsKey(Field.DisplayField) ? v[Field.DisplayField] : Value;
                    });
                }
                else
                {
                    // Otherwise the field's script itself is run, and each row whose value column
                    // equals Value posts its display text. With several matches the last post
                    // wins; with none the text is left as it was.
                    var datas = DBHelper.GetDataList(ProgramSettings.FormatFieldSign(Field.SqlScript, pro.GetFormDatas()));
                    foreach (var data in datas)
                    {
                        if (data[Field.ValueField] == Value)
                        {
                            h.Post(() =>
                            {
                                this.Text = data[Field.DisplayField];
                            });
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Picker dialog that shows the field's rows ten per page. _datas is the very list the adapter
    /// renders, including the blank row the adapter puts first.
    /// </summary>
    class SelectorDialog : Dialog
    {
        private FieldSettings Field;
        public event iEventHandler Submit;
        private bool _hasMorePage;
        private SelectorListViewAdapter _adapter;
        private List<Dictionary<string, string>> _datas;
        private string _sql;
        /// <summary>
        /// Pages are numbered from 1; Query resets to page 1, and scrolling to the end loads the
        /// next page.
        /// </summary>
        private int _pageIndex = 1;
        private int _pageSize = 10;

        public SelectorDialog(Context context, FieldSettings fs) : base(context)
        {
            Field = fs;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.RequestWindowFeature((int)Android.Views.WindowFeatures.NoTitle);
            this.RequestWindowFeature((int)WindowFeatures.Progress);
            this.Window.SetSoftInputMode(SoftInput.StateHidden);

            SetContentView(Resource.Layout.iSelectorDialog);
            var lp = this.Window.Attributes as WindowManagerLayoutParams;
            DisplayMetrics dm = new DisplayMetrics();
            Window.WindowManager.DefaultDisplay.GetMetrics(dm);
            // The window takes 80% of each screen dimension: a display 1080 pixels wide and 1920
            // high gets a window 864 by 1536.
            lp.Height = Convert.ToInt32(dm.HeightPixels * 0.8);
            lp.Width = Convert.ToInt32(dm.WidthPixels * 0.8);

            Button btnOk = FindViewById<Button>(Resource.Id.btnOk);
            btnOk.Click += (s, e) =>
            {
                Cancel();
            };

            var lv = FindViewById<ListView>(Resource.Id.listView1);

            lv.ScrollStateChanged += lv_ScrollStateChanged;
            lv.ItemClick += lv_ItemClick;

            var tbSearch = FindViewById<TextView>(Resource.Id.textView1);
            tbSearch.Click += (s, e) =>
            {
                Query();
            };

            var bitmap = Android.Graphics.BitmapFactory.DecodeResource(Context.Resources, Resource.Drawable.search);
            bitmap = Common.ZoomImage(bitmap, 80, 80);
            Android.Text.Style.ImageSpan imgSpan = new Android.Text.Style.ImageSpan(Context, bitmap);
            Android.Text.ISpannable spanText = new Android.Text.SpannableString("icon");
            // The four-character placeholder is replaced by the search icon scaled to 80 by 80,
            // and the localized Search label is appended after it.
            spanText.SetSpan(imgSpan, 0, 4, Android.Text.SpanTypes.ExclusiveExclusive);
            tbSearch.SetText(spanText, TextView.BufferType.Normal);
            tbSearch.Append(Context.GetString(Resource.String.Search));

            Query(false);
        }

        private void Query(bool sqlRebuild = true)
        {
            try
            {
                ListView lv = FindViewById<ListView>(Resource.Id.listView1);
                EditText txtFilter = FindViewById<EditText>(Resource.Id.searchEdit);
                _pageIndex = 1;

                // Field signs are filled from the current form data on every query, so the rows
                // follow edits in related fields.
                _sql = ProgramSettings.FormatFieldSign(Field.SqlScript, Common.CurrentPro.GetFormDatas());

                if (OffLine.Check)
                {
                    // Offline rows come from a local list whose key joins the project, page and
                    // field ids.
                    _datas = OffLine.GetLocalDatas(Field.Parent.ProID + Field.PageID + Field.Field);
                    if (_datas.Count == 0)
                    {
                        string jsonStr = OffLine.GetLocalJson(Field.TableName);
                        DataTable dt = DBHelper.JsonToDataTable(jsonStr);
                        int where = Field.SqlScript.ToLower().IndexOf("where");
                        if (where != -1)
                        {
                            // The text from the sixth character after the start of "where" becomes
                            // a DataTable.Select filter, so "where a = 1" yields "a = 1" once sign
                            // values are filled in.
                            string sql = ProgramSettings.FormatFieldSign(Field.SqlScript.Substring(where + 6), Field.Parent.GetFormDatas());
                            try
                            {
                                DataRow[] arr = dt.Select(sql);
                                foreach (DataRow dr in arr)
                                {
                                    var dic = new Dictionary<string, string>();
                                    foreach (DataColumn dc in dt.Columns)
                                    {
                                        dic[dc.ColumnName] = dr[dc.ColumnName].ToString();
                                    }
                                    _datas.Add(dic);
                                }
                            }
                            catch
                            {
                                // If Select rejects the expression, rows are matched by equality
                                // on each related field that is also a column. Each uses the
                                // related control's current value with its quotes doubled.
                                Console.WriteLine("設定過於複雜，不支持離線獲取");
                                var wheres = new List<string>();
                                foreach (var relevance in Field.ChangeByForm.Values)
                                {
                                    if (dt.Columns.Contains(relevance.Field))
                                    {
                                        wheres.Add(string.Format("{0}='{1}'", relevance.Field, (relevance.Control.Value ?? string.Empty).Replace("'", "''")));
                                    }
                                }
                                if (wheres.Count > 0)
                                {
                                    string where2 = string.Join(" AND ", wheres);
                                    DataRow[] dr2 = dt.Select(where2);
                                    foreach (DataRow dr in dr2)
                                    {
                                        var dic = new Dictionary<string, string>();
                                        foreach (DataColumn dc in dt.Columns)
                                        {
                                            dic[dc.ColumnName] = dr[dc.ColumnName].ToString();
                                        }
                                        _datas.Add(dic);
                                    }
                                }
                                else
                                {
                                    // When no related field matches a column, every row from the
                                    // JSON is offered.
                                    _datas = DBHelper.JsonToList(jsonStr);
                                }
                            }
                        }

                    }
                    if (_datas.Count > _pageSize)
                    {
                        // Offline, only the first page is kept here; later pages are cut from the
                        // local list while scrolling.
                        _datas.RemoveRange(_pageSize, _datas.Count - _pageSize);
                    }
                }
                else
                {
                    if (sqlRebuild)
                    {
                        string sql = _sql;
                        // A search adds the typed text as a like filter on the value and display
                        // columns. With text x, "select a,b from t order by b" becomes "select a,b
                        // from t where (a like '%x%' or b like '%x%') order by b"; " and " is used
                        // instead when " where " is already present.
                        _sql = sql.ToLower().IndexOf(" where ") == -1 ? " where " : " and ";
                        _sql += string.Format("({0} like '%{2}%' or {1} like '%{2}%')", Field.ValueField, Field.DisplayField, (txtFilter.Text ?? string.Empty).Replace("'", "''"));
                        int orderby = sql.ToLower().IndexOf(" order by ");
                        _sql = orderby == -1 ? sql + _sql : sql.Insert(orderby, _sql);
                    }
                    _datas = DBHelper.Paging2(_sql, _pageSize, _pageIndex);
                }
                // A full page means more rows may follow. This is checked before the adapter adds
                // its blank row to the same list.
                if (_datas.Count == _pageSize)
                {
                    _hasMorePage = true;
                }
                _adapter = new SelectorListViewAdapter(Context, this._datas, Field);
                lv.Adapter = _adapter;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        void lv_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Positions index _datas directly, including the adapter's blank row at position 0, so
            // tapping that row clears both the key and the text.
            iSelector iselector = Field.Control as iSelector;
            try
            {
                var dic = _datas[e.Position];
                iselector._Value = dic[Field.ValueField].ToString();
                iselector.Text = dic[Field.DisplayField].ToString();
            }
            catch
            {
                // A row missing either column also clears the selection.
                iselector._Value = string.Empty;
                iselector.Text = string.Empty;
            }
            if (Submit != null)
            {
                // Submit receives the iSelector as sender and is raised whether or not the row was
                // valid.
                Submit(iselector, e);
            }
            Cancel();
        }

        void lv_ScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            if (_adapter == null || !_hasMorePage)
            {
                return;
            }
            switch (e.ScrollState)
            {
                case ScrollState.Idle:
                    AbsListView listView = e.View;
                    // The next page is loaded only when scrolling stops with the final row
                    // visible.
                    if (listView.LastVisiblePosition == listView.Count - 1)
                    {
                        List<Dictionary<string, string>> pageData;
                        if (OffLine.Check)
                        {
                            pageData = OffLine.GetLocalDatas(Field.Parent.ProID + Field.PageID + Field.Field);
                            // Skips the pages already shown: with page index 1 and page size 10,
                            // the first 10 local rows are dropped, the next 10 kept, and the index
                            // becomes 2.
                            pageData.RemoveRange(0, _pageIndex * _pageSize);
                            if (pageData.Count > _pageSize)
                            {
                                pageData.RemoveRange(_pageSize, pageData.Count - _pageSize);
                            }
                            _pageIndex++;
                        }
                        else
                        {
                            // The index is advanced before the request, so the first scroll asks
                            // for page 2.
                            pageData = DBHelper.Paging2(_sql, _pageSize, ++_pageIndex);
                        }
                        if (pageData.Count != _pageSize)
                        {
                            // A short page ends paging, and later scrolls return at the top.
                            _hasMorePage = false;
                        }
                        foreach (var dic in pageData)
                        {
                            _datas.Add(dic);
                        }
                        _adapter.NotifyDataSetChanged();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Renders picker rows as plain text views. The constructor inserts a row with an empty display
    /// and an empty value at the front of the caller's list, the same list the dialog indexes on
    /// tap.
    /// </summary>
    class SelectorListViewAdapter : BaseAdapter
    {
        Context context;
        List<Dictionary<string, string>> dt;
        FieldSettings Field;
        public SelectorListViewAdapter(Context c, List<Dictionary<string, string>> datas, FieldSettings fs)
        {
            context = c;
            dt = datas;
            Field = fs;
            var dic = new Dictionary<string, string>();
            dic[fs.DisplayField] = string.Empty;
            dic[fs.ValueField] = string.Empty;
            datas.Insert(0, dic);
        }

        public override int Count
        {
            get
            {
                return dt.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var dic = dt[position];
            var text = string.Empty;
            try
            {
                // Mode picks the text: the value alone, "(value)display" such as "(A1)Apple" for
                // TextAndValue, or the display otherwise. A missing column leaves the line empty.
                switch (Field.Mode)
                {
                    case "OnlyValue":
                    case "OnlyValueShow":
                        text = dic[Field.ValueField];
                        break;

                    case "TextAndValue":
                        text = string.Format("({0}){1}", dic[Field.ValueField], dic[Field.DisplayField]);
                        break;

                    default:
                        text = dic[Field.DisplayField];
                        break;
                }
            }
            catch { }
            TextView tv = new TextView(context)
            {
                Text = text,
                TextSize = 18,
                Gravity = GravityFlags.CenterVertical,
            };
            tv.SetTextColor(Android.Graphics.Color.Black);
            tv.SetHeight(80);
            return tv;
        }

    }
}
