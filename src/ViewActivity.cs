/*
 * Shows one master record and its detail rows. Init builds the "Head" form from Common.CurrentPro
 * and adds a title bar, and for MasterDetail2 programs it also adds save, delete and new controls.
 * It then adds a non-paging ListView of detail rows, sized by SetHeight to show every row.
 * OnCreate runs Init through a background thread that posts back to the UI handler. OnPause stores
 * the head form values in CurrentPro.TempDatas. OnResume resets the page and NFC, and when offline
 * it refreshes the list.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Support.V4.Widget;

using Newtonsoft.Json;

namespace TalreVio
{
    /// <summary>
    /// Keeps the soft keyboard hidden when the screen opens.
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.StateHidden)]
    public class ViewActivity : Activity
    {
        /// <summary>
        /// Created with the activity, so posts from the background thread in OnCreate run Init on
        /// the UI thread.
        /// </summary>
        private Handler handler = new Handler();

        private ProgramSettings ps;
        private ListView _ListView;

        private NFC _NFC;
        private Button _btnNew;

        private void Init()
        {
            // BuildForm must run before SetValues, because values are written into the controls it
            // creates.
            Common.CurrentActivity = this;

            ps = Common.CurrentPro;
            LinearLayout body = FindViewById<LinearLayout>(Resource.Id.body);
            ps.BuildForm(body, this);
            ps.SetValues();
            Common.CurrentPro.TempData = null;
            FindViewById<Button>(Resource.Id.btnQueryPanel).Visibility = ViewStates.Gone;

            TextView txtTitle = new TextView(this)
            {
                Text = Common.CurrentPro.PageSettings["Body"].PageName,
                TextSize = 22,
            };
            // The setting is "A,R,G,B". With the default "255,00,51,102" the result is
            // Argb(255,0,51,102); any other part count falls back to that colour, and a
            // non-numeric part throws FormatException.
            string[] v = Settings.GetXml("AppTitleThemeColor", "255,00,51,102").Split(new char[] { ',' });
            if (v.Length == 4)
            {
                txtTitle.SetBackgroundColor(Color.Argb(Convert.ToInt32(v[0]), Convert.ToInt32(v[1]), Convert.ToInt32(v[2]), Convert.ToInt32(v[3])));
            }
            else
            {
                txtTitle.SetBackgroundColor(Color.Argb(255, 0, 51, 102));
            }
            txtTitle.SetTextColor(Color.White);
            txtTitle.Gravity = GravityFlags.CenterHorizontal;

            LinearLayout.LayoutParams paramsText = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            paramsText.TopMargin = 20;
            txtTitle.LayoutParameters = paramsText;
            body.AddView(txtTitle);

            if (ps.ProType == ProType.MasterDetail2)
            {
                Button btnSave = FindViewById<Button>(Resource.Id.btnSave);
                btnSave.Click += btnSave_Click;

                Button btnDelete = FindViewById<Button>(Resource.Id.btnDelete);
                btnDelete.Click += btnDelete_Click;

                // Delete stays disabled for an unsaved record; the AfterSave handler below enables
                // it.
                if (ps.State == DataState.New)
                {
                    btnDelete.Enabled = false;
                }

                // After a save, delete is re-enabled and permissions are reapplied; after a
                // delete, the screen closes.
                if (ps.Lists.ContainsKey(ps.PageID))
                {
                    ps.Lists[ps.PageID].AfterSave += (s, e) =>
                    {
                        btnDelete.Enabled = true;
                        ps.Permission.SetPermission(btnSave, btnDelete);
                    };
                    ps.Lists[ps.PageID].AfterDelete += (s, e) =>
                    {
                        Finish();
                    };
                }
                ps.Permission.SetPermission(btnSave, btnDelete);

                paramsText = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _btnNew = new Button(this)
                {
                    LayoutParameters = paramsText,
                };
                _btnNew.SetBackgroundColor((Settings.GetColor("AppBtnThemeColor", "255,15,199,255")));
                _btnNew.SetTextColor(Color.White);
                _btnNew.SetText(Resource.String.ListNew, TextView.BufferType.Normal);
                // Refuses while the current record is unsaved. Otherwise it resets CurrentPro to a
                // blank "Body" record and opens the editor.
                _btnNew.Click += (s, e) =>
                {
                    if (Common.CurrentPro.State == DataState.New)
                    {
                        MessageBox.Show(this, null, Resource.String.AlertSavedDataFirst);
                        return;
                    }
                    Common.CurrentPro.PageID = "Body";
                    Common.CurrentPro.State = DataState.New;
                    Common.CurrentPro.Data = new Dictionary<string, string>();
                    StartActivity(new Intent(this, typeof(EditActivity2)));
                };
                // Invisible rather than Gone, so the button still takes its space in the layout.
                if (!ps.PageSettings["Body"].Permission.AllowNew)
                {
                    _btnNew.Visibility = ViewStates.Invisible;
                }
                body.AddView(_btnNew);
            }
            else
            {
                FindViewById<LinearLayout>(Resource.Id.edit_button).Visibility = ViewStates.Gone;
            }

            _ListView = new ListView(this);

            // The list shows the "Head" data set. It is stored under "Body" so OnResume and other
            // screens can find it.
            ListViewControl lv = new ListViewControl(this, _ListView, "Body");
            lv.Paging = false;
            lv.Init(Common.CurrentPro.Datas["Head"]);
            lv.AfterSave += AfterSave;
            lv.AfterDelete += AfterDelete;
            body.AddView(_ListView);

            Common.CurrentPro.Lists["Body"] = lv;


            SetHeight(_ListView);
        }

        private void AfterSave(object sender, EventArgs e)
        {
            SetHeight(_ListView);
        }

        private void AfterDelete(object sender, EventArgs e)
        {
            SetHeight(_ListView);
        }

        /// <summary>
        /// Measure(0,0) measures each row with no size limit, then adds 10 per row and 20 overall.
        /// For example, three 60px rows give 3*70+20 = 230. Without an adapter nothing changes.
        /// </summary>
        public void SetHeight(ListView lv = null)
        {
            if (lv == null) lv = _ListView;
            if (lv == null || lv.Adapter == null)
            {
                return;
            }
            int totalHeight = 0;
            int count = lv.Adapter.Count;
            for (int i = 0; i < count; i++)
            {
                // No recycled view is passed, so each row view is created fresh just for
                // measuring.
                View adapter = lv.Adapter.GetView(i, null, lv);
                adapter.Measure(0, 0);
                totalHeight += (adapter.MeasuredHeight + 10);
            }

            ViewGroup.LayoutParams p = lv.LayoutParameters;
            p.Height = totalHeight + 20;
            lv.LayoutParameters = p;
        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.view);

            Common.Init(this);
            try
            {
                // Init touches views, so the background thread posts it to the UI handler instead
                // of calling it directly.
                MessageBox.OpenProgress(this);
                Common.Thread(() =>
                    {
                        handler.Post(() =>
                        {
                            Init();
                        });
                        MessageBox.CloseProgress();
                        return;
                    });

            }
            catch (Exception e)
            {
                MessageBox.ShowError(this, e);
            }

        }
        protected override void OnPause()
        {
            base.OnPause();
            string key = "Head";
            // Replaces any earlier "Head" snapshot with the form values as they stand at pause.
            if (Common.CurrentPro.TempDatas == null)
            {
                Common.CurrentPro.TempDatas = new Dictionary<string, Dictionary<string, string>>();
            }
            if (Common.CurrentPro.TempDatas.ContainsKey(key))
            {
                Common.CurrentPro.TempDatas.Remove(key);
            }
            Common.CurrentPro.TempDatas.Add(key, Common.CurrentPro.GetFormDatas("Head"));
        }
        protected override void OnNewIntent(Intent intent)
        {
            // _NFC is set in OnResume; tags delivered to this activity are read and written into
            // the form.
            _NFC.ResultAndSetValue(intent, this);
        }

        void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // On a successful save the screen closes.
                ps.SaveDatas(this, () =>
                {
                    Finish();
                }, true, true);
            }
            catch (Exception e2)
            {
                MessageBox.ShowError(this, e2);
            }
        }

        void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                ps.DeleteDatas(this);
            }
            catch (Exception e2)
            {
                MessageBox.ShowError(this, e2);
            }

        }

        protected override void OnResume()
        {
            base.OnResume();
            Common.CurrentActivity = this;
            // Resets to "Head", since the New button switches CurrentPro to "Body" before opening
            // the editor.
            Common.CurrentPro.PageID = "Head";

            _NFC = NFC.Init(this);

            // Only in offline mode is the list refreshed and its height recomputed on return.
            if (!OffLine.Check) { return; }
            if (!Common.CurrentPro.Lists.ContainsKey("Body")) { return; }

            var list = Common.CurrentPro.Lists["Body"];
            if (list is ListViewControl)
            {
                var vc = list as ListViewControl;
                vc.Adapter.NotifyDataSetChanged();
            }
            SetHeight(_ListView);
        }

    }
}
