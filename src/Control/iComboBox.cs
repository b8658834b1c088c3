/*
 * Drop-down control whose rows come from FieldSettings: a fixed Datas list, locally stored offline
 * rows, or the field's SQL filled from form data. Loading runs on the thread pool, and the
 * finished list is swapped in on the thread that created the control. The remembered Value is then
 * selected again. When any rows exist, the first row is a blank one. User picks notify dependent
 * fields through ChangeByDatas when SetChangeBy enabled it.
 */
using Android.Content;
using Android.Database;
using Android.Views;
using Android.Widget;
using TalreVio.Control;
using System;
using System.Collections.Generic;
using Android.OS;

namespace TalreVio.Control
{
    class iComboBox : Spinner, iControl
    {
        /// <summary>
        /// dt and ls are index-aligned: ls holds the display text of each row in dt, and a spinner
        /// position indexes both.
        /// </summary>
        List<Dictionary<string, string>> dt;

        private FieldSettings _fs;

        private List<string> ls;

        private string _Value;

        private bool _change;
        public string Value
        {
            get { return _Value; }
            set
            {
                // 清單還在載入時先記住，載入後再選取
                _Value = value;
                if (dt != null)
                {
                    for (int i = 0; i < dt.Count; i++)
                    {
                        // Exact string match on ValueField. An empty string selects the blank
                        // first row, while null matches no row and leaves the selection as it was.
                        if (dt[i][_fs.ValueField] == value)
                        {
                            this.SetSelection(i);
                            return;
                        }
                    }
                }
            }
        }
        public FieldSettings Field
        {
            get
            {
                return _fs;
            }
        }

        /// <summary>
        /// Created on the constructing thread, so Post from the worker returns to it. The control
        /// must therefore be built on a thread with a looper, normally the UI thread.
        /// </summary>
        Handler handler = new Handler();


        public iComboBox(Context context, FieldSettings fs)
            : base(context)
        {
            _fs = fs;

            if (!string.IsNullOrWhiteSpace(fs.SqlScript) || (Field.Datas!=null))
            {
                BindDatas(fs.Parent.Data);
            }

            this.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(iSpinner_ItemSelected);
        }


        void iSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // 選到的就是設定的值（載入或程式設定），不算使用者變更
            if (dt[e.Position][_fs.ValueField] == _Value) return;
            _Value = dt[e.Position][_fs.ValueField];
            if (_change)
            {
                _fs.ChangeByDatas(); 
            }
        }

        private void BindDatas(Dictionary<string, string> cd)
        {
            Common.ThreadPool(() =>
            {
                // 在背景建好新清單（預設資料另外複製，空白列不加進共用的清單），回到主執行緒才換上
                List<Dictionary<string, string>> rows;
                if (Field.Datas != null)
                {
                    rows = new List<Dictionary<string, string>>(Field.Datas);
                } else if (OffLine.Check)
                {
                    // Offline rows are looked up by the program ID, page ID and field name
                    // concatenated with no separator.
                    rows = OffLine.GetLocalDatas(Field.Parent.ProID + Field.PageID + Field.Field);
                }
                else
                {
                    rows = DBHelper.GetDataList(ProgramSettings.FormatFieldSign(_fs.SqlScript, cd));
                }
                var names = new List<string>();
                if (rows.Count > 0)
                {
                    Dictionary<string, string> d = new Dictionary<string, string>();
                    d.Add(_fs.ValueField, string.Empty);
                    d.Add(_fs.DisplayField, string.Empty);
                    rows.Insert(0, d);
                    foreach (Dictionary<string, string> r in rows)
                    {
                        names.Add((r[_fs.DisplayField]).ToString());
                    }
                }

                handler.Post(() => { dt = rows; ls = names; this.Adapter = new ArrayAdapter(this.Context, Android.Resource.Layout.SimpleSpinnerItem, ls); Value = _Value; }); ;
            }, null);
        }

        /// <summary>
        /// Runs synchronously and inserts the blank row into the list passed in, so the caller's
        /// list gains that row. It does not reselect the remembered Value.
        /// </summary>
        public void BindDatas(List<Dictionary<string, string>> datas) {
            dt = datas;
            ls = new List<string>();
            if (dt.Count > 0)
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                d.Add(_fs.ValueField, string.Empty);
                d.Add(_fs.DisplayField, string.Empty);
                dt.Insert(0, d);
                foreach (Dictionary<string, string> r in dt)
                {
                    ls.Add((r[_fs.DisplayField]).ToString());
                }
            }
            this.Adapter = new ArrayAdapter(this.Context, Android.Resource.Layout.SimpleSpinnerItem, ls);
        }

        #region iControl 成员

        public void ChangeBy()
        {
            BindDatas(Common.CurrentPro.GetFormDatas()); 
        }

        public void SetChangeBy(bool enable = true)
        {
            _change = enable;
        }

        #endregion
    }
}
