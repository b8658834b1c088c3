/*
 * Edits one detail ("Body") record of the shared Common.CurrentPro program and reuses the
 * EditDetail1 layout. OnCreate calls Init directly on the UI thread. Init sets PageID to "Body"
 * and hides the footer for MasterDetailView and ViewDetail. For other types it wires save and
 * delete and hooks into the "Body" list control registered by ListViewActivity2, then builds and
 * fills the form. OnPause stores the form values in TempData, and OnResume puts
 * Common.CurrentActivity and the "Body" page ID back.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using TalreVio.Control;

namespace TalreVio
{
    /// <summary>
    /// StateHidden hides the keyboard when the screen first opens, but unlike EditActivity1's
    /// StateAlwaysHidden it lets the keyboard reopen later.
    /// </summary>
    [Activity(WindowSoftInputMode = Android.Views.SoftInput.StateHidden)]
    public class EditActivity2 : Activity
    {
        private ProgramSettings ps;
        private Button btnDelete;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.EditDetail1);
            Common.Init(this, string.Empty);
            try
            {
                Init();
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(this, ex);
            }
        }

        private void Init()
        {
            Common.CurrentActivity = this;
            ps = Common.CurrentPro;
            ps.PageID = "Body";
            // Emptied before BuildForm so this form starts with no entries left from an earlier
            // one.
            ps.SaveAction.Clear();
            if(Common.CurrentPro.ProType == ProType.MasterDetailView || Common.CurrentPro.ProType == ProType.ViewDetail)
            {
                FindViewById<LinearLayout>(Resource.Id.footer).Visibility = ViewStates.Gone;
            }
            else
            {
                //初始化按钮
                Button btnSave = FindViewById<Button>(Resource.Id.btnSave);
                btnSave.Click += new EventHandler(this.btnSave_Click);
                btnDelete = FindViewById<Button>(Resource.Id.btnDelete);
                btnDelete.Click += new EventHandler(this.btnDelete_Click);
                // A new detail record has nothing to delete yet.
                if (ps.State == DataState.New)
                    btnDelete.Enabled = false;

                // The "Body" entry is read without a ContainsKey check, so this expects the list
                // control ListViewActivity2 stores there; if it is absent, the
                // KeyNotFoundException reaches OnCreate's catch and shows an error.
                ps.Lists[ps.PageID].AfterSave += (object s, EventArgs e) =>
                {
                    btnDelete.Enabled = true;
                    ps.Permission.SetPermission(btnSave, btnDelete);
                };
                // Deleting the detail record closes this screen.
                ps.Lists[ps.PageID].AfterDelete += (object s, EventArgs e) =>
                {
                    this.Finish();
                };
                ps.Permission.SetPermission(btnSave, btnDelete);
            }
            //创建表单
            LinearLayout layout = this.FindViewById<LinearLayout>(Resource.Id.layout);
            ps.BuildForm(layout, this);
            ps.SetValues();
            // Cleared once SetValues has filled the form.
            Common.CurrentPro.TempData = null;
        }

        protected override void OnPause()
        {
            base.OnPause();
            Common.CurrentPro.TempData = Common.CurrentPro.GetFormDatas();
        }

        protected override void OnResume()
        {
            base.OnResume();
            Common.CurrentActivity = this;
            // The shared PageID is set back to "Body" whenever this screen returns to the
            // foreground.
            Common.CurrentPro.PageID = "Body";
        }

        void btnSave_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The callback closes the screen.
                ps.SaveDatas(this, () =>
                {
                    this.Finish();
                });
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(this, ex);
            }
        }

        void btnDelete_Click(object sender, System.EventArgs e)
        {
            try
            {
                ps.DeleteDatas(this);
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(this, ex);
            }
        }
    }
}
