/*
 * Lets the user pick a customer by narrowing through four cascading spinners for building, arch,
 * house and customer. Each spinner is filled from a DBHelper query scoped to Common.UD.NO_COMP.
 * Each spinner keeps a parallel list of row dictionaries, and the Get helpers map the selected
 * position back to its key column. Changing an upper spinner rebinds every spinner below it.
 * Submit copies the chosen customer's NO_CUST and NM_CUSTS into the iCustSelector passed in,
 * raises Submit with that selector as sender, then closes the dialog.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Text;
using TalreVio.Control;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Util;

namespace TalreVio.Control
{
    class CustSelectorDialog : Android.App.Dialog
    {
        iCustSelector _cs;
        Button _submit;

        /// <summary>
        /// Row lists from the queries, index-aligned with the display strings in the matching
        /// spinner's adapter.
        /// </summary>
        List<Dictionary<string, string>> _buildDatas;
        List<Dictionary<string, string>> _archDatas;
        List<Dictionary<string, string>> _houseDatas;
        List<Dictionary<string, string>> _custDatas;

        Spinner _buildSpinner;
        Spinner _archSpinner;
        Spinner _houseSpinner;
        Spinner _custSpinner;


        /// <summary>
        /// Raised only on Submit, after the selector's Value and Text are set, so handlers see the
        /// new customer.
        /// </summary>
        public event iEventHandler Submit;

        int _simple = Android.Resource.Layout.SimpleSpinnerItem;

        public CustSelectorDialog(Context context, iCustSelector cs)
            : base(context)
        {
            _cs = cs;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Window features must be requested before SetContentView, so these calls come first.
            RequestWindowFeature((int)WindowFeatures.NoTitle);

            RequestWindowFeature((int)WindowFeatures.Progress);
            Window.SetSoftInputMode(Android.Views.SoftInput.StateHidden);

            SetContentView(Resource.Layout.CustSelectorDialog);

            var lay = Window.Attributes;

            DisplayMetrics cMetrics = new DisplayMetrics();
            Window.WindowManager.DefaultDisplay.GetMetrics(cMetrics);

            // The window takes 80% of the display in each dimension. For a 1080 by 1920 pixel
            // screen that is 864 by 1536.
            lay.Height = Convert.ToInt32(cMetrics.HeightPixels * 0.8);
            lay.Width = Convert.ToInt32(cMetrics.WidthPixels * 0.8);

            FindViewById<Button>(Resource.Id.button1).Click += (s, e) =>
            {
                Cancel();
            };

            // _submit must be assigned before Build runs, because BindCust sets its Enabled state.
            _submit = FindViewById<Button>(Resource.Id.button2);
            _submit.Click += (s, e) =>
            {
                // The button is enabled only when the customer spinner had a selection at the last
                // BindCust, so this position indexes into _custDatas, which is aligned with the
                // adapter.
                Dictionary<string, string> item = _custDatas[_custSpinner.SelectedItemPosition];
                _cs.Value = item["NO_CUST"];
                _cs.Text = item["NM_CUSTS"];
                if (Submit != null)
                {
                    Submit(_cs, null);
                }
                Cancel();
            };

            Build();
        }

        private void Build()
        {
            // Row layout in pixels: each row is 80 high with a 20 bottom margin, its label is 120
            // wide, and the spinner fills the rest.
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 80);
            lp.SetMargins(0, 0, 0, 20);

            LinearLayout.LayoutParams lp2 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            
            LinearLayout.LayoutParams lp3 = new LinearLayout.LayoutParams(120, 80);

            LinearLayout ll = FindViewById<LinearLayout>(Resource.Id.linearlayout3);
            LinearLayout layout = new LinearLayout(base.Context);
            layout.Orientation = Android.Widget.Orientation.Horizontal;
            layout.LayoutParameters = lp;

            TextView text = new TextView(base.Context);
            text.Text = base.Context.GetString(Resource.String.CustSelectorDialog_build);
            text.TextSize = 20;
            text.Gravity = GravityFlags.CenterVertical;
            text.LayoutParameters = lp3;
            text.SetTextColor(Color.Black);
            layout.AddView(text);

            _buildSpinner = new Spinner(base.Context);
            _buildSpinner.LayoutParameters = lp2;
            _buildSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(_buildSpinner_ItemSelected);
            // Buildings load once. The arch, house and customer lists are reloaded from the
            // current selection above them.
            _buildDatas = DBHelper.GetDataList("SELECT NO_BUILD, NM_BUILDS FROM ST1_BUDM WHERE NO_COMP='{0}'", Escape(Common.UD.NO_COMP));
            List<string> Datas = new List<string>();
            foreach (Dictionary<string, string> d in _buildDatas)
            {
                Datas.Add(d["NM_BUILDS"]);
            }
            
            _buildSpinner.Adapter = new ArrayAdapter(base.Context, _simple, Datas);
            layout.AddView(_buildSpinner);

            ll.AddView(layout);

            layout = new LinearLayout(base.Context);
            layout.Orientation = Android.Widget.Orientation.Horizontal;
            layout.LayoutParameters = lp;

            text = new TextView(base.Context);
            text.Text = base.Context.GetString(Resource.String.CustSelectorDialog_arch);
            text.TextSize = 20;
            text.Gravity = GravityFlags.CenterVertical;
            text.LayoutParameters = lp3;
            text.SetTextColor(Color.Black);
            layout.AddView(text);

            _archSpinner = new Spinner(base.Context);
            _archSpinner.LayoutParameters = lp2;
            _archSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(_archSpinner_ItemSelected);
            // Spinners are created top-down and each Bind reads the selections above it, so this
            // order must hold. BindArch needs the building spinner, BindHouse the arch one, and
            // BindCust the house one.
            BindArch();
            layout.AddView(_archSpinner);

            ll.AddView(layout);

            layout = new LinearLayout(base.Context);
            layout.Orientation = Android.Widget.Orientation.Horizontal;
            layout.LayoutParameters = lp;

            text = new TextView(base.Context);
            text.Text = base.Context.GetString(Resource.String.CustSelectorDialog_house);
            text.TextSize = 20;
            text.Gravity = GravityFlags.CenterVertical;
            text.LayoutParameters = lp3;
            text.SetTextColor(Color.Black);
            layout.AddView(text);

            _houseSpinner = new Spinner(base.Context);
            _houseSpinner.LayoutParameters = lp2;
            _houseSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(_houseSpinner_ItemSelected);
            BindHouse();
            layout.AddView(_houseSpinner);

            ll.AddView(layout);


             layout = new LinearLayout(base.Context);
            layout.Orientation = Android.Widget.Orientation.Horizontal;
            layout.LayoutParameters = lp;

            text = new TextView(base.Context);
            text.Text = base.Context.GetString(Resource.String.CustSelectorDialog_client);
            text.TextSize = 20;
            text.Gravity = GravityFlags.CenterVertical;
            text.LayoutParameters = lp3;
            text.SetTextColor(Color.Black);
            layout.AddView(text);

            _custSpinner = new Spinner(base.Context);
            _custSpinner.LayoutParameters = lp2;
            // The customer spinner has no ItemSelected handler because no other spinner depends on
            // it. Its row is read only on Submit.
            BindCust();
            layout.AddView(_custSpinner);

            ll.AddView(layout);
        }

        /// <summary>
        /// Each handler rebinds every spinner below the one that changed, top-down, so a lower
        /// query sees the upper spinners' current picks.
        /// </summary>
        void _houseSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            BindCust(); 
        }

        void _archSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            BindHouse();
            BindCust(); 
        }

        void _buildSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            BindArch();
            BindHouse();
            BindCust(); 
        }

        private void BindCust() {

            // Combines the customer whose NO_CUST matches the chosen house's NO_CUSTO with the one
            // matching its NO_CUSTR. The second is displayed as its NO_CUST, a space and NM_CUSTS.
            // Placeholders {0} to {3} are company, building, arch and house.
            _custDatas = DBHelper.GetDataList(@"
                SELECT NO_CUST,NM_CUSTS FROM CO1_CUST WHERE NO_COMP='{0}' AND NO_CUST=(SELECT NO_CUSTO FROM ST1_HS WHERE NO_BUILD='{1}' AND NO_ARCH='{2}' AND NO_HOUSE='{3}' AND NO_COMP='{0}') 
                UNION 
                SELECT NO_CUST, NO_CUST+' '+NM_CUSTS as NM_CUSTS FROM CO1_CUST WHERE NO_COMP='{0}' AND NO_CUST=(SELECT NO_CUSTR FROM ST1_HS WHERE NO_BUILD='{1}' AND NO_ARCH='{2}' AND NO_HOUSE='{3}' AND NO_COMP='{0}') ", Escape(Common.UD.NO_COMP), Escape(GetBuild()), Escape(GetArch()), Escape(GetHouse()));
            List<string> Datas = new List<string>();
            foreach (Dictionary<string, string> d in _custDatas)
            {
                Datas.Add(d["NM_CUSTS"]);
            }
            _custSpinner.Adapter = new ArrayAdapter(base.Context, _simple, Datas);

            // A spinner reports position -1 when it has no selection, such as when the query
            // returned no rows. Submit stays disabled then.
            _submit.Enabled = _custSpinner.SelectedItemPosition == -1 ? false : true;
        }
        
        private void BindHouse() {

            _houseDatas = DBHelper.GetDataList("SELECT NO_HOUSE,NM_HOUSE FROM ST1_HS WHERE NO_BUILD='{1}' AND NO_COMP='{0}' AND NO_ARCH='{2}' ORDER BY ST1_HS.NM_HOUSE", Escape(Common.UD.NO_COMP), Escape(GetBuild()), Escape(GetArch()));
            List<string> Datas = new List<string>();
            foreach (Dictionary<string, string> d in _houseDatas)
            {
                Datas.Add(d["NM_HOUSE"]);
            }
            _houseSpinner.Adapter = new ArrayAdapter(base.Context, _simple, Datas);
        }

        private void BindArch() {
            _archDatas = DBHelper.GetDataList("SELECT NO_ARCH,NM_ARCH FROM ST1_ARCH WHERE NO_COMP='{0}' AND NO_BUILD='{1}'", Escape(Common.UD.NO_COMP), Escape(GetBuild()));
            List<string> Datas = new List<string>();
            foreach (Dictionary<string, string> d in _archDatas)
            {
                Datas.Add(d["NM_ARCH"]);
            }
            _archSpinner.Adapter = new ArrayAdapter(base.Context, _simple, Datas);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside the quoted literals of the query
        /// strings, and turns null into an empty string. For example, a'b becomes a''b.
        /// </summary>
        private static string Escape(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Key of the selected building, or an empty string when nothing is selected, which the
        /// dependent queries then receive as ''. GetArch and GetHouse follow the same pattern.
        /// </summary>
        private object GetBuild()
        {
            return _buildSpinner.SelectedItemPosition != -1 ? _buildDatas[_buildSpinner.SelectedItemPosition]["NO_BUILD"] : string.Empty;
        }

        private object GetArch()
        {
            return _archSpinner.SelectedItemPosition != -1 ? _archDatas[_archSpinner.SelectedItemPosition]["NO_ARCH"] : string.Empty;
        }

        private object GetHouse()
        {
            return _houseSpinner.SelectedItemPosition != -1 ? _houseDatas[_houseSpinner.SelectedItemPosition]["NO_HOUSE"] : string.Empty;
        }
    }
}
