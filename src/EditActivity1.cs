/*
 * Shows the header ("Head") edit form of the shared Common.CurrentPro program. It builds and fills
 * the form, and wires save and delete buttons unless the program type is View or MasterDetailView.
 * For master-detail types it adds a button that opens the "Body" list in ListViewActivity2.
 * OnCreate hands Init to the UI thread through handler; OnResume sets PageID back to "Head" and
 * prepares NFC, which OnNewIntent uses to set field values from an incoming intent. OnPause stores
 * the form values in CurrentPro.TempData, and Init sets TempData to null once the form is filled.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Web;
using Android.Webkit;
using TalreVio.Control;

namespace TalreVio
{
    /// <summary>
    /// StateAlwaysHidden keeps the soft keyboard closed when this window gets input focus, even if
    /// a form field is focused.
    /// </summary>
    [Activity(WindowSoftInputMode = Android.Views.SoftInput.StateAlwaysHidden)]
    public class EditActivity1 : Activity
    {
        /// <summary>
        /// Same object as Common.CurrentPro, assigned in Init; the save and delete handlers read
        /// it.
        /// </summary>
        private ProgramSettings ps;
        private Button btnDelete;
        /// <summary>
        /// Assigned in OnResume and read by OnNewIntent.
        /// </summary>
        private NFC _NFC;
        /// <summary>
        /// Constructed with the activity on the UI thread, so work posted to it from the worker
        /// thread in OnCreate runs on the UI thread.
        /// </summary>
        Handler handler = new Handler();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.EditDetail1);
            Common.Init(this);
            try
            {
                MessageBox.OpenProgress(this);
                // Init touches views, so the worker posts it back through handler; CloseProgress
                // follows the post without waiting for Init to run.
                Common.Thread(() =>
                {
                    handler.Post(() =>
                    {
                        Init();
                    });
                    MessageBox.CloseProgress();
                });
            }
            catch (Exception ex)
            {
                // Init catches its own exceptions, so this catch sees failures from opening the
                // progress dialog or starting the thread.
                MessageBox.ShowError(this, ex);
            }
        }

        private void Init()
        {
            try
            {
                Common.CurrentActivity = this;
                ps = Common.CurrentPro;

                // Emptied before BuildForm so this form starts with no entries left from an
                // earlier one.
                ps.SaveAction.Clear();
                // These read-only types hide the whole footer, and no save or delete handlers are
                // attached.
                if (Common.CurrentPro.ProType == ProType.View || Common.CurrentPro.ProType == ProType.MasterDetailView)
                {
                    FindViewById<LinearLayout>(Resource.Id.footer).Visibility = ViewStates.Gone;
                }
                else
                {
                    //初始化按钮
                    Button btnSave = FindViewById<Button>(Resource.Id.btnSave);
                    btnSave.Click += new EventHandler(this.btnSave_Click);
                    btnDelete = FindViewById<Button>(Resource.Id.btnDelete);
                    btnDelete.Click += new EventHandler(btnDelete_Click);
                    // A new record has nothing to delete yet; the AfterSave hook below enables the
                    // button once the record is stored.
                    if (ps.State == DataState.New)
                        btnDelete.Enabled = false;

                    // The hooks are attached only when a list control is registered under the
                    // current page ID.
                    if (ps.Lists.ContainsKey(ps.PageID))
                    {
                        // After a save the record exists, so delete is enabled and SetPermission
                        // is applied again, giving it the last word on both buttons.
                        ps.Lists[ps.PageID].AfterSave += (object s, EventArgs e) =>
                        {
                            btnDelete.Enabled = true;
                            ps.Permission.SetPermission(btnSave, btnDelete);
                        };
                        ps.Lists[ps.PageID].AfterDelete += (object s, EventArgs e) =>
                        {
                            this.Finish();
                        };
                    }
                    // Runs after the New-state check, so the permission call is the last to set
                    // the buttons.
                    ps.Permission.SetPermission(btnSave, btnDelete);
                }
                //创建表单
                LinearLayout layout = FindViewById<LinearLayout>(Resource.Id.layout);
                ps.BuildForm(layout, this);
                ps.SetValues();
                Common.CurrentPro.TempData = null;
                if(Common.CurrentPro.ProType == ProType.MasterDetail || Common.CurrentPro.ProType == ProType.MasterDetailView)
                {
                    //初始化明细按钮
                    var btnLink = FindViewById<Button>(Resource.Id.btnLink);
                    // The detail link appears only for a record in Edit state; New and other
                    // states hide it.
                    if (Common.CurrentPro.State == DataState.Edit)
                        btnLink.Visibility = ViewStates.Visible;
                    else
                        btnLink.Visibility = ViewStates.Gone;
                    // Without "Body" page settings the button keeps its layout text.
                    if (Common.CurrentPro.PageSettings.ContainsKey("Body"))
                        btnLink.Text = Common.CurrentPro.PageSettings["Body"].PageName;
                    btnLink.Click += (s, e) =>
                    {
                        // PageID switches to "Body" before the detail list opens; OnResume sets it
                        // back to "Head" when this screen returns.
                        Common.CurrentPro.PageID = "Body";
                        StartActivity(new Intent(this, typeof(ListViewActivity2)));
                    };
                }
            }
            catch(Exception ex)
            {
                // Failures are only written to the console, so the form may stay partly built with
                // no message shown.
                Console.WriteLine(ex.ToString());
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Snapshot of the current field values kept on the shared program while another screen
            // is on top.
            Common.CurrentPro.TempData = Common.CurrentPro.GetFormDatas();
            Common.Events.Execute(EventType.EditPause);
        }

        protected override void OnNewIntent(Intent intent)
        {
            // Android calls this when a new intent reaches this already-running activity; the NFC
            // helper reads it and sets field values.
            _NFC.ResultAndSetValue(intent, this);
        }

        void btnSave_Click(object sender, System.EventArgs e)
        {
            var btn = sender as View;
            //实际产品在保存时会报错：
            //java.lang.IndexOutOfBoundsException: InvalidateDisplayListsView: detachViewFromParent called for a child that is not attached
            try
            {
                // Focus moves from the field being edited to the button before SaveDatas runs.
                btn.Focusable = true;
                btn.FocusableInTouchMode = true;
                btn.RequestFocus();
                // The callback passed to SaveDatas closes this activity.
                ps.SaveDatas(this, () =>
                {
                    this.Finish();
                });
            }
            catch(Exception ex)
            {
                MessageBox.ShowError(this, ex);
            }
            finally
            {
                // Focus flags are turned off again so the button does not keep taking focus on
                // later touches.
                if (btn != null)
                {
                    btn.Focusable = false;
                    btn.FocusableInTouchMode = false;
                }
            }
        }

        void btnDelete_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Closing the screen is left to the AfterDelete hook attached in Init.
                ps.DeleteDatas(this);
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(this, ex);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            try
            {
                Common.CurrentActivity = this;
                // Reset on every resume because the detail link sets the shared PageID to "Body".
                Common.CurrentPro.PageID = "Head";
                _NFC = NFC.Init(this);
                Common.Events.Execute(EventType.EditResume);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
