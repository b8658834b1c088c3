/*
 * Builds the row views for a list of data rows, one horizontal LinearLayout per position. GetView
 * hands every position to Create, which adds an icon and then either one label/value pair per
 * visible field or all fields joined into one line, depending on Common.CurrentPro.IsSingleRow. A
 * subscriber to Creating takes over filling the text area. Edit rewrites an already built row in
 * place by finding its children through the same fixed view IDs that Create assigns, so the two
 * must keep matching ID schemes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TalreVio
{
	public class ListViewAdapter : iBaseAdapter
	{
		/// <summary>
		/// Static, so one icon source is shared by every adapter instance; blank or whitespace
		/// falls back to the bundled default drawable.
		/// </summary>
		public static string ListIcon;
		public ListViewAdapter(Activity c,string pageid, List<Dictionary<string, string>> datas)
			: base(c, pageid, datas)
		{
		}

		/// <summary>
		/// convertView is ignored, so a fresh row is built for every call rather than recycled.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			return Create(position);
		}
		public event iListViewAdapterEventHandler Creating;
		/// <summary>
		/// A passed-in layout is emptied and refilled; null makes a new one.
		/// </summary>
		public override LinearLayout Create(int position, LinearLayout rl = null)
		{
			if (rl == null)
			{
				rl = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
			}
			else
				rl.RemoveAllViews();

			rl.SetPadding(0, 20, 0, 20);
			ImageView imageView = new ImageView(Context)
			{
				Id = 20003,
				LayoutParameters = new RelativeLayout.LayoutParams(50, 50)
			};

			imageView.SetScaleType(ImageView.ScaleType.FitXy);
			imageView.SetPadding(8, 8, 8, 8);
			if (string.IsNullOrWhiteSpace(ListIcon))
			{
				imageView.SetImageResource(Resource.Drawable.listicon_def);
			}
			else
			{
				// The download completes through the callback, which enlarges the view to 150x150
				// and shows the file at the returned path.
				FileManage.Download(ListIcon, (p) =>
				{
					imageView.LayoutParameters = new RelativeLayout.LayoutParams(150, 150);
					imageView.SetImageURI(Android.Net.Uri.Parse(p));
				}, null, null, FileSqlTable.UploadFile);
			}

			RelativeLayout.LayoutParams rlp2 = new RelativeLayout.LayoutParams(-2, -2);
			rlp2.AddRule(LayoutRules.RightOf, imageView.Id);
			rlp2.AddRule(LayoutRules.CenterVertical);

			StringBuilder singleRowText = new StringBuilder();
			int id = 21000;
			LinearLayout ll1 = new LinearLayout(Context) { Id = 20002, Orientation = Orientation.Vertical };
			ll1.LayoutParameters = rlp2;

			// With a Creating handler, only the handler's content is added to the row and field
			// processing is skipped, so the icon is not added either.
			if (Creating != null)
			{
				Creating(ll1, position);
				rl.AddView(ll1);
				return rl;
			}

			foreach (FieldSettings fs in Common.CurrentPro.Fields[PageID].Values)
			{
				if (!fs.IsShowGrid) continue;
				// FormatText returning null drops the field from the row; its callback loads an
				// image field into the row's icon view.
				string value = FormatText(position, fs, () =>
				{
					LoadImage(position, imageView, fs);
				});
				if (value == null) continue;

				if (!Common.CurrentPro.IsSingleRow)
				{
					// Each shown field takes two consecutive IDs, label then value: the first
					// field gets 21000 and 21001, the second 21002 and 21003.
					int tid = id++;
					int tid2 = id++;

					LinearLayout ll = CreateTextRow(Context, fs, value, tid, tid2);
					ll1.AddView(ll);
				}
				else
				{
					// Single-row text separates fields with two spaces and prefixes "Name:" unless
					// IsShowTag is set, e.g. "Ann  Name:Bob  ".
					string tt = value + "  ";
					singleRowText.Append(fs.IsShowTag ? tt : fs.Name + ":" + tt);
				}
			}

			rl.AddView(imageView);

			if (!Common.CurrentPro.IsSingleRow)
			{
				rl.AddView(ll1);
			}
			else
			{
				// In single-row mode id was never incremented, so this view gets 21000, the ID
				// Edit looks up for it.
				TextView textView = new TextView(Context) { Id = id, Text = singleRowText.ToString(), TextSize = Settings.FontSize3 };
				textView.SetTextColor(Color.Black);
				rl.AddView(textView);
			}
			return rl;
		}

		LinearLayout Edit(int position, View convertView)
		{
			LinearLayout rl = (LinearLayout)convertView;
			ImageView imageView = rl.FindViewById<ImageView>(20003);

			StringBuilder singleRowText = new StringBuilder();
			int id = 21000;
			LinearLayout ll1 = rl.FindViewById<LinearLayout>(20002);
			if (Creating != null)
			{
				ll1.RemoveAllViews();
				Creating(ll1, position);
				return rl;
			}

			foreach (FieldSettings fs in Common.CurrentPro.Fields[PageID].Values)
			{
				if (!fs.IsShowGrid) continue;

				string tempValue;
				switch (fs.ControlType)
				{
					case ControlType.ComboBox:
					case ControlType.Selector:
					case ControlType.CustSelector:
						// Selector-type fields prefer the companion "<field>_text" entry for
						// display and fall back to the raw field value.
						tempValue = Datas[position].ContainsKey(fs.Field + "_text") ? Datas[position][fs.Field + "_text"] : Datas[position][fs.Field];
						break;
					case ControlType.DateField:
						tempValue = Datas[position][fs.Field];
						// An empty date stays empty; any other value is parsed and shown as
						// year/month/day.
						tempValue = string.IsNullOrEmpty(tempValue) ? string.Empty : Convert.ToDateTime(tempValue).ToString("yyyy/MM/dd");
						break;
					case ControlType.Image:
						// Image fields update the icon and take no text IDs, so the next field
						// reuses the current pair.
						LoadImage(position, imageView, fs);
						continue;
					default:
						tempValue = Datas[position][fs.Field];
						break;
				}

				if (!Common.CurrentPro.IsSingleRow)
				{
					int tid = id++;
					int tid2 = id++;
					rl.FindViewById<TextView>(tid).Text = fs.Name + ":";
					rl.FindViewById<TextView>(tid2).Text = tempValue;
				}
				else
				{
					string tt = tempValue + "  ";
					singleRowText.Append(fs.IsShowTag ? tt : fs.Name + ":" + tt);
				}
			}

			if (Common.CurrentPro.IsSingleRow)
				rl.FindViewById<TextView>(id).Text = singleRowText.ToString();

			return rl;
		}

		/// <summary>
		/// Wraps a bare name in a FieldSettings so both overloads share one layout path.
		/// </summary>
		public static LinearLayout CreateTextRow(Context context, string name, string value, int? id = null, int? id2 = null)
		{
			return CreateTextRow(context, new FieldSettings() { Name = name }, value, id, id2);
		}
		public static LinearLayout CreateTextRow(Context context, FieldSettings fs, string value, int? id = null, int? id2 = null)
		{
			LinearLayout ll = new LinearLayout(context) { Orientation = Orientation.Horizontal };

			// With IsShowTag set, no label view is created and id is not applied, leaving only the
			// value.
			if (!fs.IsShowTag)
			{
				TextView tvName = new TextView(context)
				{
					Text = fs.Name + ":",
					TextSize = Settings.FontSize3
				};
				// -2 is WRAP_CONTENT for both dimensions.
				tvName.LayoutParameters = new LinearLayout.LayoutParams(-2, -2) { LeftMargin = 10 };
				if (id != null) tvName.Id = id.Value;
				tvName.SetTextColor(Color.Black);
				ll.AddView(tvName);
			}

			TextView tvValue = new TextView(context)
			{
				Text = value,
				TextSize = Settings.FontSize3
			};
			tvValue.LayoutParameters = new LinearLayout.LayoutParams(-2, -2) { LeftMargin = 10 };
			if (id2 != null) tvValue.Id = id2.Value;
			tvValue.SetTextColor(Color.Black);
			ll.AddView(tvValue);

			return ll;
		}
	}
}
