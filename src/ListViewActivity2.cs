/*
 * Lists the detail ("Body") records of the current master record and lets the user add one in
 * EditActivity2. It sets the shared PageID to "Body" on create and back to "Head" on destroy. It
 * picks footer buttons by program type and permissions, and it stores its ListViewControl in
 * Common.CurrentPro.Lists under "Body", where EditActivity2 attaches its save and delete hooks.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TalreVio.Control;

namespace TalreVio
{
    [Activity]
    public class ListViewActivity2 : Activity
    {
        Handler handler = new Handler();
        private ListViewControl _list;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Hands the shared page ID back to the header form.
            Common.CurrentPro.PageID = "Head";
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Common.CurrentPro.PageID = "Body";
            this.SetContentView(Resource.Layout.EditDetailList2);
            Common.Init(this, string.Empty);
            // MasterDetailView hides the whole footer, and HtmlView hides just the add button.
            if (Common.CurrentPro.ProType == ProType.MasterDetailView)
            {
                FindViewById<LinearLayout>(Resource.Id.footer).Visibility = ViewStates.Gone;
            }
            else if(Common.CurrentPro.ProType == ProType.HtmlView)
            {
                FindViewById<Button>(Resource.Id.btnAdd).Visibility = ViewStates.Gone;
            }
            else
            {
                FindViewById<Button>(Resource.Id.btnUserAdd).Visibility = ViewStates.Gone;
                Button btnAdd = FindViewById<Button>(Resource.Id.btnAdd);
                btnAdd.Click += (s, e) =>
                {
                    // A fresh empty record in New state is prepared before EditActivity2 opens.
                    Common.CurrentPro.PageID = "Body";
                    Common.CurrentPro.State = DataState.New;
                    Common.CurrentPro.Data = new Dictionary<string, string>();
                    StartActivity(new Intent(this, typeof(EditActivity2)));
                };
                // Add stays in the layout but is Invisible, keeping its space, unless both the
                // master-detail permission and the Body page permission allow new rows.
                if (!(Common.CurrentPro.Permission as MasterDetailPermission).AllowBodyAdd ||
                    !Common.CurrentPro.PageSettings["Body"].Permission.AllowNew)
                    btnAdd.Visibility = ViewStates.Invisible;
            }

            _list = new ListViewControl(this, FindViewById<ListView>(Resource.Id.list), "Body");
            MessageBox.OpenProgress(this);
            Common.Thread(() =>
            {
                handler.Post(() =>
                {
                    // The detail list is filled from the header's data set.
                    _list.Init(Common.CurrentPro.Datas["Head"]);
                });
                // Remove before Add replaces a list left from an earlier visit; Dictionary.Add
                // alone would throw ArgumentException on the duplicate key.
                Common.CurrentPro.Lists.Remove("Body");
                Common.CurrentPro.Lists.Add("Body", _list);
                MessageBox.CloseProgress();
            }, () => { MessageBox.CloseProgress(); });
        }
    }
}
