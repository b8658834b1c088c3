/*
 * Provides a tap-to-open multi-select field whose value is a comma-separated list of ids, while
 * the box shows the matching display names. Options come from the field's own Datas or from its
 * SQL script. They are cached in Datas plus a parallel list of display strings, so one list
 * position indexes both. Tapping or focusing opens MultiSelectorDialog, whose MultiSelectorAdapter
 * edits the same SelectedList instance the dialog holds. On submit the dialog writes the chosen
 * ids and names straight back into the selector and raises Submit, which runs dependent-field
 * updates when SetChangeBy enabled it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;

namespace TalreVio.Control
{
    internal class iMultiSelector : EditText, iControl
    {
        private FieldSettings _fs;

        public FieldSettings Field
        {
            get { return _fs; }
        }
        /// <summary>
        /// Display strings in Datas order, built by BindDatas; once it is non-null the options
        /// count as bound.
        /// </summary>
        List<string> ls;

        /// <summary>
        /// Internal so the dialog can store the submitted ids without going through the Value
        /// setter's lookup.
        /// </summary>
        internal string _Value;
        public List<Dictionary<string, string>> Datas { get; set; }
        /// <summary>
        /// Largest number of ticks the dialog accepts: 0 means no limit, and 1 switches the dialog
        /// to pick-and-close.
        /// </summary>
        public int AllowCount { get; set; }

        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                // Clearing the value also clears the text without binding any options.
                if (string.IsNullOrEmpty(_Value))
                {
                    Text = string.Empty;
                    return;
                }
                // Binding happens lazily; if no option source yields data, the text keeps whatever
                // it showed before.
                if (Datas == null) BindDatas();
                if (Datas == null) return;

                // Ids are matched exactly with no trimming, and names come out in Datas order. For
                // example, value "5,2" against ids 1 to 5 named A to E shows "B,E". Unknown ids
                // are dropped.
                var ids = _Value.Split(',').ToList();
                var vs = new List<string>();
                foreach (var data in Datas)
                {
                    if (ids.Contains(data[_fs.ValueField]))
                    {
                        vs.Add(data[_fs.DisplayField]);
                    }
                }
                Text = string.Join(",", vs);
            }
        }

        public iMultiSelector(Context context, FieldSettings fs)
            : base(context)
        {
            Init(fs);
        }

        public iMultiSelector(Context context, FieldSettings fs,
            List<Dictionary<string, string>> data)
            : base(context)
        {
            Datas = data;
            Init(fs);
        }

        private void Init(FieldSettings fs)
        {
            _fs = fs;
            // A null input type keeps the keyboard away, so the box is changed only through the
            // dialog.
            this.InputType = Android.Text.InputTypes.Null;
            this.SetSingleLine();
            this.Click += iMultiSelector_Click;
            this.FocusChange += iMultiSelector_FocusChange;
            // Color[1] is a hex RGB string, and prefixing "FF" adds full alpha. So "336699" parses
            // as 0xFF336699, which Convert.ToInt32 with base 16 returns as a negative ARGB int
            // that Color accepts.
            if (fs.Color.Length > 1 && !string.IsNullOrEmpty(fs.Color[1]))
                this.SetTextColor(new Android.Graphics.Color(Convert.ToInt32(
                    "FF" + fs.Color[1], 16)));
        }

        public void BindDatas(Dictionary<string, string> query = null)
        {
            // Returns early only when options exist and the display list is already built, so
            // Datas supplied to the constructor still get their display list on the first call.
            if (Datas != null && Datas.Count > 0 && ls != null) return;
            // Field.Datas, when present, replaces any data passed to the constructor. The SQL
            // script is used only when it is absent.
            if (Field.Datas != null)
                Datas = Field.Datas;
            else if (!string.IsNullOrWhiteSpace(_fs.SqlScript))
            {
                // Without an explicit query, the values handed to FormatFieldSign come from the
                // current program's loaded data while it is loading, and otherwise from the form's
                // current entries.
                if (query == null)
                    query = Common.CurrentPro.LoadDataing ?
                        Common.CurrentPro.Data : Common.CurrentPro.GetFormDatas();
                var sql = ProgramSettings.FormatFieldSign(_fs.SqlScript, query);
                Datas = DBHelper.GetDataList(sql);
            }

            // The display list is rebuilt from whatever Datas holds now. With no data it stays
            // empty, which still marks binding as done.
            ls = new List<string>();
            if (Datas != null)
            {
                foreach (var data in Datas)
                {
                    ls.Add(data[_fs.DisplayField]);
                }
            }
        }

        public MultiSelectorDialog ShowDialog()
        {
            BindDatas();
            List<int> selected = new List<int>();

            // Preselected positions are indexes into Datas; they match the dialog rows because the
            // display list is built in the same order.
            if (!string.IsNullOrEmpty(Value))
            {
                var ids = Value.Split(',').ToList();
                int i = 0;
                foreach (var data in Datas)
                {
                    if (ids.Contains(data[_fs.ValueField]))
                    {
                        selected.Add(i);
                    }
                    i++;
                }
            }
            MultiSelectorDialog ms = new MultiSelectorDialog(this.Context, this);
            ms.List = ls;
            ms.Datas = this.Datas;
            ms.SelectedList = selected;
            ms.AllowCount = this.AllowCount;
            // A submit triggers the field's dependent updates only when SetChangeBy enabled it.
            if (_change)
            {
                ms.Submit += new iEventHandler((s2, e2) =>
                {
                    _fs.ChangeByDatas();
                });
            }
            ms.Show();
            return ms;
        }

        public string GetText(string value = null)
        {
            try
            {
                // Unlike the Value setter, names here follow the order of the ids given: "5,2"
                // yields "E,B".
                if (value == null) value = Value;
                if (Datas == null || Datas.Count == 0)
                    BindDatas();
                var vs = new List<string>();
                foreach (var s in value.Split(','))
                {
                    foreach (var data in Datas)
                    {
                        if (data[Field.ValueField] == s)
                            vs.Add(data[Field.DisplayField]);
                    }
                }
                var ret = string.Join(",", vs);
                // When nothing matches, or on any exception, the raw ids are returned so the
                // caller still gets text.
                return string.IsNullOrWhiteSpace(ret) ? value : ret;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return value;
            }
        }

        void iMultiSelector_FocusChange(object sender, FocusChangeEventArgs e)
        {
            // Only gaining focus opens the dialog; losing it does nothing.
            if (!this.IsFocused) return;
            this.ShowDialog();
        }

        void iMultiSelector_Click(object sender, EventArgs e)
        {
            this.ShowDialog();
        }

        private bool _change = false;
        #region IControl 成員
        public void ChangeBy()
        {
        }
        public void SetChangeBy(bool enable = true)
        {
            _change = enable;
        }
        #endregion
    }

    /// <summary>
    /// Dialog hosting the checkbox list. It reads positions from SelectedList and writes the result
    /// back into the owning selector.
    /// </summary>
    class MultiSelectorDialog : Dialog
    {
        iMultiSelector _ms;
        public List<string> List { get; set; }
        public List<int> SelectedList { get; set; }
        public List<Dictionary<string, string>> Datas { get; set; }
        public int AllowCount { get; set; }
        public event iEventHandler Submit;
        ListView lv;
        MultiSelectorAdapter _Adapter;
        public MultiSelectorDialog(Context context, iMultiSelector ms)
            : base(context)
        {
            this._ms = ms;
            this.RequestWindowFeature((int)WindowFeatures.NoTitle);
            this.RequestWindowFeature((int)WindowFeatures.Progress);
            this.Window.SetSoftInputMode(Android.Views.SoftInput.StateHidden);
            this.Window.SetBackgroundDrawableResource(
                Android.Resource.Color.Transparent);
            this.SetContentView(Resource.Layout.popwindow);
            DisplayMetrics dm = new DisplayMetrics();
            Window.WindowManager.DefaultDisplay.GetMetrics(dm);
            // The window takes 80% of each screen dimension, so a 1920 by 1080 pixel display gives
            // 1536 by 864.
            Window.Attributes.Height = Convert.ToInt32(dm.HeightPixels * 0.8);
            Window.Attributes.Width = Convert.ToInt32(dm.WidthPixels * 0.8);
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            lv = this.FindViewById<ListView>(Resource.Id.listView1);
            _Adapter = new MultiSelectorAdapter(this.Context, List);
            _Adapter.SelectedDatas = SelectedList;
            _Adapter.AllowCount = AllowCount;
            lv.Adapter = _Adapter;
            // Tapping a row toggles its checkbox (found by the id the adapter assigns), whose
            // change handler updates SelectedList. In single-choice mode the tap submits as soon
            // as one item is selected.
            lv.ItemClick += delegate(object s, AdapterView.ItemClickEventArgs e)
            {
                var cb = e.View.FindViewById<CheckBox>(20003);
                cb.Checked = !cb.Checked;
                if (AllowCount == 1 && SelectedList.Count == 1)
                {
                    btnSubmit2_Click(null, null);
                }
            };
            // Single-choice mode hides the Cancel/OK bar because a tap submits directly.
            if (AllowCount == 1)
            {
                var bottom = FindViewById<LinearLayout>(Resource.Id.linearLayout2);
                bottom.Visibility = Android.Views.ViewStates.Gone;
            }
            else
            {
                var btnCancel = this.FindViewById<Button>(Resource.Id.btnCancel);
                btnCancel.Click += delegate(object s, EventArgs e)
                {
                    this.Cancel();
                };
                var btnOk = this.FindViewById<Button>(Resource.Id.btnSubmit2);
                btnOk.Click += btnSubmit2_Click;
            }
        }

        void btnSubmit2_Click(object sender, EventArgs e)
        {
            var values = new List<string>();
            var vs = new List<string>();
            // Sorting plus Distinct store the ids in list order with no repeats. For example,
            // ticking row 3 and then row 0 stores row 0's id first.
            SelectedList.Sort();
            foreach (var i in SelectedList.Distinct())
            {
                var data = Datas[i];
                values.Add(data[_ms.Field.ValueField]);
                vs.Add(data[_ms.Field.DisplayField]);
            }
            // Writing _Value directly skips the setter's lookup, since the names are already known
            // here.
            _ms._Value = string.Join(",", values);
            _ms.Text = string.Join(",", vs);
            // Submit fires after the selector is updated, with the selector as sender; the dialog
            // closes afterwards.
            if (Submit != null)
                Submit(this._ms, null);
            this.Cancel();
        }
    }

    /// <summary>
    /// Builds one checkbox-and-label row per display string and keeps SelectedDatas, the dialog's
    /// shared position list, in step with the checkboxes.
    /// </summary>
    public class MultiSelectorAdapter : BaseAdapter
    {
        Context context;
        List<string> data;
        public List<int> SelectedDatas { get; set; }
        public int AllowCount { get; set; }
        public MultiSelectorAdapter(Context c, List<string> datas)
        {
            context = c;
            data = datas;
        }

        #region implement abstract members of BaseAdapter

        public override int Count
        {
            get { return data.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }
        // 获取一定位置上的View
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A fresh row is built on every call without reusing convertView, so each handler
            // captures its own position.
            RelativeLayout rl = new RelativeLayout(context);
            RelativeLayout.LayoutParams cbLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            cbLayoutParams.AddRule(LayoutRules.CenterVertical);
            // The fixed id lets the dialog find the checkbox in a row and lets the label sit to
            // its right. Making it non-focusable keeps the ListView's row clicks working.
            CheckBox cb = new CheckBox(context)
            {
                Id = 20003,
                LayoutParameters = cbLayoutParams,
                Focusable = false
            };
            // The initial tick is set before the handler is attached, so redrawing a row does not
            // add its position again.
            if (SelectedDatas.Contains(position))
                cb.Checked = true;
            cb.CheckedChange += delegate(object s, CheckBox.CheckedChangeEventArgs e)
            {
                // In single-choice mode a tick replaces the selection with this row. With a limit,
                // a tick beyond it is undone, so AllowCount 3 with three picked reverts a fourth.
                // AllowCount 0 means unlimited.
                if (AllowCount == 1 && e.IsChecked)
                {
                    SelectedDatas.Clear();
                    SelectedDatas.Add(position);
                }
                else if (AllowCount != 0 && e.IsChecked && SelectedDatas.Count >= AllowCount)
                {
                    // Undoing the tick fires this handler again with IsChecked false, which only
                    // tries to remove a position that was never added.
                    cb.Checked = !e.IsChecked;
                }
                else if (e.IsChecked)
                    SelectedDatas.Add(position);
                else
                {
                    SelectedDatas.Remove(position);
                }
            };
            RelativeLayout.LayoutParams tvLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            tvLayoutParams.AddRule(LayoutRules.RightOf, cb.Id);
            tvLayoutParams.AddRule(LayoutRules.CenterVertical);
            tvLayoutParams.LeftMargin = 5;
            TextView tv = new TextView(context)
            {
                Text = data[position],
                TextSize = 18,
                LayoutParameters = tvLayoutParams
            };
            tv.SetTextColor(Android.Graphics.Color.Black);
            rl.AddView(cb);
            rl.AddView(tv);
            return rl;
        }
        #endregion
    }
}
