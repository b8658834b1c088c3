/*
 * Lists workflow entries taken from the static Datas and opens the selected one. OnCreate fills a
 * ListViewControl on the UI thread, and each row shows date, comment name and title. Tapping a row
 * calls ShowFlow, which looks up the entry's ProID in SYS_FLOWDATAS on a pool thread and starts
 * FlowContextActivity with ProID and CommentID. ShowFlow is static and takes a Context, so it can
 * be called without this activity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System.Threading;
using TalreVio.Control;

namespace TalreVio
{
    [Activity]
    public class FlowActivity : Activity
    {
        Handler handler = new Handler();
        ListViewControl _list;
        /// <summary>
        /// Read in OnCreate and never assigned in this class.
        /// </summary>
        public static List<Dictionary<string, string>> Datas;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.EditDetailList2);
            Common.Init(this, "Flow");
            FindViewById<Button>(Resource.Id.btnUserAdd).Click += (s, e) =>
            {
            };
            // No footer actions are offered on this list.
            FindViewById<LinearLayout>(Resource.Id.footer).Visibility = ViewStates.Gone;

            _list = new ListViewControl(this, FindViewById<ListView>(Resource.Id.list), "Head");
            MessageBox.OpenProgress(this);
            Common.Thread(() =>
            {
                handler.Post(() =>
                {
                    // Each row reads the "Date", "CommentName" and "Title" keys; a missing key
                    // throws KeyNotFoundException while the row is built.
                    _list.Init(Datas, (ViewGroup vg, int p) =>
                    {
                        var dr = _list.Datas[p];
                        vg.AddView(ListViewAdapter.CreateTextRow(this, this.GetString(Resource.String.flow_time), dr["Date"]));
                        vg.AddView(ListViewAdapter.CreateTextRow(this, this.GetString(Resource.String.flowItem_delegation), dr["CommentName"]));
                        vg.AddView(ListViewAdapter.CreateTextRow(this, this.GetString(Resource.String.flow_name), dr["Title"]));
                    }, (object s, AdapterView.ItemClickEventArgs e) =>
                    {
                        var dr = _list.Datas[e.Position];
                        // The row must carry "CommentID" and "KeyValue".
                        ShowFlow(this, dr["CommentID"], dr["KeyValue"]);
                    });
                });
                MessageBox.CloseProgress();
            }, () => { MessageBox.CloseProgress(); });
        }

        public static void ShowFlow(Context context, string CommentID, string KeyValue)
        {
            MessageBox.OpenProgress(context);
            // Created on the calling thread, so the error message below is posted back to that
            // thread.
            Handler handler = new Handler();
            Common.ThreadPool(() =>
            {
                try
                {
                    // Single quotes are doubled before formatting into the SQL literal; for
                    // example an ID of a'b becomes a''b.
                    var ProID = DBHelper.ExecuteScalar("SELECT f.ProID\r\n                          FROM SYS_FLOWDATAS f \r\n                          WHERE LISTID='{0}'", CommentID?.Replace("'", "''"));
                    Intent intent = new Intent(context, typeof(FlowContextActivity));
                    intent.PutExtra("ProID", ProID);
                    intent.PutExtra("CommentID", CommentID);
                    // Started from the pool thread through the supplied context.
                    context.StartActivity(intent);
                    MessageBox.CloseProgress();
                }
                catch (Exception ex)
                {
                    Log.Error("Flow Error:", ex.ToString());
                    MessageBox.CloseProgress();
                    handler.Post(() =>
                    {
                        // If the lookup or the start fails, a message is shown on the handler's
                        // thread.
                        MessageBox.Show(context, null, Resource.String.flow_no);
                    });
                }
            });
        }
    }
}
