/*
 * Holds the rows of a list screen and keeps them in step with saves, deletes and refreshes, while
 * subclasses draw the rows by overriding Bind and ReBind. Init loads the data, either from
 * OffLine.GetDatas or, online, from SQL built by the server through HttpRequest.QuerySqlBuilder.
 * It keeps that SQL in QuerySql. Datas, _position and _pageIndex are shared by all methods:
 * ReBind(sql) replaces Datas with page 1 of a new query, and RefreshCurrentData rewrites the row
 * at _position. Init must come first, because the handlers and refresh methods read Datas, and
 * RefreshCurrentData sends QuerySql.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TalreVio
{
    /// <summary>
    /// 多筆資料維護
    /// </summary>
    public class ListControl
    {
        protected string QuerySql;

        protected string _pageid; //root id
        protected Activity _context;

        protected View _View;
        protected View _preView;

        #region 公用屬性
        public bool HasMorePage
        {
            get;
            set;
        }

        public List<Dictionary<string, string>> Datas
        {
            get;
            set;
        }

        /// <summary>
        /// Set to true by the constructor. When it is false, Init loads every matching row in one
        /// query instead of a page of 20.
        /// </summary>
        public bool Paging //主從 子檔需分頁
        {
            get;
            set;
        }
        #endregion

        #region 變數
        protected int _pageIndex = 1;
        /// <summary>
        /// _position stays -1 until a row is chosen or a new row is saved. RefreshCurrentData
        /// indexes Datas with it, so by then it must point at an existing row.
        /// </summary>
        protected int _position = -1;
        #endregion

        public ListControl(Activity context, View view, string pageid)
        {
            _View = view;
            _context = context;
            _pageid = pageid;
            Paging = true;
        }

        public void Init(Dictionary<string, string> data)
        {
            Init(JsonConvert.SerializeObject(data));
        }

        public void Init(string json)
        {
            try
            {
                if (OffLine.Check)
                {
                    Datas = OffLine.GetDatas(_pageid, json);
                }
                else
                {
                    QuerySql = ProgramSettings.FormatFieldSign(HttpRequest.QuerySqlBuilder(Common.CurrentPro.ProID, _pageid, json));

                    var datas = (Paging)
                        ? DBHelper.Paging2(QuerySql, 20, _pageIndex)
                        : DBHelper.GetDataList(QuerySql);

                    if (datas == null) { datas = new List<Dictionary<string, string>>(); }
                    Datas = datas;
                }

                // Exactly 20 rows, the page size, is taken to mean more pages may exist; a shorter
                // list leaves HasMorePage unchanged. No rows shows a toast unless the program type
                // is MasterDetail2 or ViewDetail.
                if (Datas.Count == 20)
                {
                    HasMorePage = true;
                }
                else if (Datas.Count == 0)
                {
                    switch (Common.CurrentPro.ProType)
                    {
                        case ProType.MasterDetail2:
                        case ProType.ViewDetail:
                            break;
                        default:
                            MessageBox.Toast(_context, _context.GetString(Resource.String.NoData), ToastLength.Long);
                            break;
                    }
                }

                // Each Init call attaches one more copy of each handler.
                AfterSave += new iEventHandler(PS_AfterSave);
                AfterDelete += new iEventHandler(PS_AfterDelete);

                Bind();

            }
            catch (Exception ex)
            {
                MessageBox.ShowError(_context, ex);
            }
        }

        /// <summary>
        /// 綁定
        /// </summary>
        public virtual void Bind()
        {

        }

        /// <summary>
        /// 刷新
        /// </summary>
        public virtual void ReBind(bool refreshDatas = false)
        {

        }

        void PS_AfterDelete(object sender, EventArgs e)
        {
            // Contains compares dictionaries by reference, so only the row object held as
            // Common.CurrentPro.Data is removed; an equal copy would not match.
            if (Datas.Contains(Common.CurrentPro.Data))
            {
                Datas.Remove(Common.CurrentPro.Data);
                ReBind();
            }
        }

        void PS_AfterSave(object sender, EventArgs e)
        {
            // Only a save outside Edit state inserts a row, and sender must be the saved row's
            // dictionary, or the cast throws. The row goes to the top and becomes the current
            // position.
            if (Common.CurrentPro.State != DataState.Edit)
            {
                Datas.Insert(0, (Dictionary<string, string>)sender);
                ReBind();
                _position = 0;
            }
        }

        /// <summary>
        /// Bound to the constructing thread's Looper, so posted actions run on that thread, the UI
        /// thread when the list is built there.
        /// </summary>
        Handler handler = new Handler();

        public void ReBind(string sql)
        {
            // Offline, a new query is ignored and Datas is left as it is.
            if (OffLine.Check)
            {
                return;
            }

            MessageBox.OpenProgress(_context,null);

            Common.Thread(() =>
            {
                QuerySql = ProgramSettings.FormatFieldSign(sql);

                // Assigning _pageIndex = 1 inside the call resets paging to the first page.
                // HasMorePage then becomes true only for a full page of 20.
                List<Dictionary<string, string>> list = DBHelper.Paging2(QuerySql, 20, _pageIndex = 1);
                if (list == null) { list = new List<Dictionary<string, string>>(); }
                HasMorePage = list.Count == 20;

                if (list.Count == 0)
                {
                    handler.Post(() =>
                    {
                        MessageBox.Toast(_context, _context.GetString(Resource.String.NoData), ToastLength.Short);
                    });
                }

                // 清單由 UI 執行緒重填，與讀取它的 adapter 同一執行緒
                handler.Post(() =>
                {
                    Datas.Clear();
                    foreach (Dictionary<string, string> d in list)
                    {
                        Datas.Add(d);
                    }
                    ReBind();
                });

                MessageBox.CloseProgress();
            });
        }

        /// <summary>
        /// 單筆
        /// </summary>
        public void RefreshCurrentData(List<string> fields = null)
        {
            ProgramSettings cpro = Common.CurrentPro;

            if (OffLine.Check)
            {
                // Offline, the row at _position is simply replaced by the current form values.
                Datas[_position] = Common.CurrentPro.GetFormDatas();
                return;
            }

            // The form values and the current query are each encrypted here, and Request(mode)
            // then encrypts the whole request again.
            string res = HttpRequest.Request(HttpRequestMode.SplicingSql,
               "type", "RefreshCurrentData",
               "proid", cpro.ProID,
               "pageid", _pageid,
               "json", Common.Encrypt(JsonConvert.SerializeObject(cpro.GetFormDatas()), "<encryption-key>"),
               "qs", Common.Encrypt(QuerySql, "<encryption-key>"));

            if (string.IsNullOrWhiteSpace(res)) { return; }
            var list = DBHelper.JsonToList(res);

            // When no row comes back, form values are copied into the existing row, but only for
            // keys the row already has.
            if (list.Count == 0)
            {
                var datas = Common.CurrentPro.GetFormDatas();
                foreach (var k in datas.Keys)
                {
                    if (Datas[_position].ContainsKey(k))
                    {
                        Datas[_position][k] = datas[k];
                    }
                }
                return;
            }

            var data = list[0];
            var temp = Common.CurrentPro.GetFormDatas();

            // With no field list, the server row replaces the page's temporary data. With a list,
            // only those fields are copied from the server row into the form values, and a field
            // missing from that row throws KeyNotFoundException. Either way, the list row receives
            // the full server row.
            if (fields == null)
            {
                Common.CurrentPro.TempDatas[_pageid] = data;
            }
            else
            {
                foreach (var k in fields)
                {
                    temp[k] = data[k];
                }
                Common.CurrentPro.TempDatas[_pageid] = temp;
            }

            Datas[_position] = data;

            Common.CurrentPro.SetValues();

            ReBind();
        }

        #region Event
        public event iEventHandler AfterSave;
        public event iEventHandler AfterDelete;
        public event iEventHandler AfterSelect;

        /// <summary>
        /// Raises AfterSave with null EventArgs; with no subscribers nothing happens. Init
        /// subscribes PS_AfterSave, so the sender must be the saved row's dictionary.
        /// </summary>
        public void OnAfterSave(object sender)
        {
            if (AfterSave != null)
            {
                AfterSave(sender, null);
            }
        }

        public void OnAfterDelete(object sender)
        {
            if (AfterDelete != null)
            {
                AfterDelete(sender, null);
            }
        }

        public void OnAfterSelect(object sender)
        {
            if (AfterSelect != null)
            {
                AfterSelect(sender, null);
            }
        }
        #endregion
    }
}
