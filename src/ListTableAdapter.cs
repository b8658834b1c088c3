/*
 * Shows a list of record dictionaries as a table. The constructor fills the page's header row with
 * one label per grid-visible, non-image field, and Create builds a matching horizontal row for
 * each record. Header and data cells both come from AddNormalText with the same ColSpan weights,
 * so they line up as columns. Update rebuilds only the row at Position, and only when that row is
 * on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TalreVio
{
    public class ListTableAdapter : iBaseAdapter
    {
        private Handler handler = new Handler();

        /// <summary>
        /// The activity's layout must contain listhead. Image fields are skipped here just as
        /// Create skips them, so header and rows have the same column count.
        /// </summary>
        public ListTableAdapter(Activity c, string pageid, List<Dictionary<string, string>> datas) : base(c, pageid, datas)
        {
            var head = c.FindViewById<LinearLayout>(Resource.Id.listhead);
            head.SetMinimumHeight(80);
            head.Visibility = ViewStates.Visible;
            foreach (var fd in Common.CurrentPro.Fields[PageID].Values.Where(p => p.IsShowGrid && p.ControlType != ControlType.Image))
            {
                head.AddView(AddNormalText(fd.Name, fd, 20000));
            }
        }

        /// <summary>
        /// The row is rebuilt from its record on every call, so the recycled convertView is
        /// replaced rather than refilled.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            convertView = Create(position);
            return convertView;
        }

        /// <summary>
        /// With no row given, this makes a fresh row. Given one, as Update does, it clears the
        /// row's cells and refills them so the same view shows the current record.
        /// </summary>
        public override LinearLayout Create(int position, LinearLayout rl = null)
        {
            if (rl == null)
            {
                rl = new LinearLayout(Context);
                rl.Orientation = Orientation.Horizontal;
                rl.SetMinimumHeight(80);
            }
            else
                rl.RemoveAllViews();
            // Only cells that are actually added take an id. With fields A, an image and B, the
            // cells get 20000 and 20001. Edit finds cells by this numbering.
            var id = 20000;
            foreach (var fd in Common.CurrentPro.Fields[PageID].Values.Where(p => p.IsShowGrid))
            {
                var d = Datas[position];
                string text;
                switch (fd.ControlType)
                {
                    case ControlType.Image:
                        continue;
                    case ControlType.ComboBox:
                    case ControlType.Selector:
                    case ControlType.CustSelector:
                        // Selection fields show the display text stored under the field name plus
                        // "_text" when the record has it, and the raw value otherwise.
                        text = d.ContainsKey(fd.Field + "_text") ? d[fd.Field + "_text"] : d[fd.Field];
                        break;
                    case ControlType.DateField:
                    case ControlType.DateField2:
                        text = d[fd.Field] ?? string.Empty;
                        // A value the parser accepts is used directly. An eight-character yyyyMMdd
                        // value is retried as yyyy/MM/dd. If neither parses, the raw text is
                        // shown, and null shows as empty.
                        if (DateTime.TryParse(text, out DateTime date) ||
                           (text.Length == 8 && DateTime.TryParse(text.Substring(0, 4) + "/" + text.Substring(4, 2) + "/" + text.Substring(6, 2), out date)))
                        {
                            text = date.ToString("yyyy/MM/dd");
                        }
                        break;
                    case ControlType.DateText:
                        text = d[fd.Field];
                        // Any non-empty value must convert to a date and time, because
                        // Convert.ToDateTime throws on text it cannot parse.
                        text = string.IsNullOrEmpty(text) ? string.Empty : Convert.ToDateTime(text).ToString("yyyy/MM/dd HH:mm");
                        break;
                    default:
                        // Each record needs a key for every shown field, or the indexer throws.
                        text = d[fd.Field];
                        break;
                }
                rl.AddView(AddNormalText(text, fd, id++));
            }
            return rl;
        }

        private LinearLayout Edit(int position, View convertView)
        {
            var li = (LinearLayout)convertView;
            var id = 20000;
            foreach (var fd in Common.CurrentPro.Fields[PageID].Values.Where(p => p.IsShowGrid))
            {
                var text = FormatText(position, fd, null);
                if (text == null) continue;
                li.FindViewById<TextView>(id++).Text = text;
            }
            return li;
        }

        private View AddRightText(string text, FieldSettings fs, int id)
        {
            var rl = new RelativeLayout(Context);
            rl.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent)
            {
                Weight = fs.ColSpan
            };
            var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentRight);
            var label = new TextView(Context)
            {
                Id = id,
                Text = text,
                TextSize = Settings.FontSize3,
                LayoutParameters = lp,
            };
            label.SetBackgroundColor(Color.DarkOrange);
            label.SetTextColor(Color.Black);
            label.SetPadding(10, 0, 10, 0);
            rl.AddView(label);
            return rl;
        }

        private View AddNormalText(string text, FieldSettings fs, int id)
        {
            // Width 0 with a weight gives each cell the share ColSpan over the sum of shown
            // ColSpans. For example, ColSpan 2 beside ColSpan 1 gets two thirds.
            var lp = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent)
            {
                Weight = fs.ColSpan,
                LeftMargin = 10,
            };
            var tv = new TextView(Context)
            {
                Id = id,
                Text = text,
                TextSize = Settings.FontSize3,
                LayoutParameters = lp
            };
            tv.SetTextColor(Color.Black);
            tv.SetPadding(10, 25, 10, 10);
            return tv;
        }

        public override void Update()
        {
            if (!Position.HasValue) return;
            // ListView children are only the visible rows, so the index is shifted by the first
            // visible position: record 12 with record 9 at the top is child 3. An off-screen
            // record yields no LinearLayout and is skipped.
            var view = ((ViewGroup)ListView).GetChildAt(Position.Value - ListView.FirstVisiblePosition);
            if (view is LinearLayout)
            {
                Create(Position.Value, view as LinearLayout);
            }
        }
    }
}
