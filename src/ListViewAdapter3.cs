/*
 * Draws one list row: an icon, followed by a column of text for each field of the current page
 * that is marked for the grid. The text comes from FormatText in the base adapter, while image
 * fields load into the row icon through LoadImage instead. The same Create builds new rows for
 * GetView and refreshes rows in place for Update, which passes in the existing row to be emptied
 * and refilled.
 */
using System;
using System.Collections.Generic;

using Android;

using Android.App;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Speech;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;

namespace TalreVio
{
	public class ListViewAdapter3 : iBaseAdapter
	{
		public ListViewAdapter3(Activity c, string pageid, List<Dictionary<string, string>> datas)
			: base(c, pageid, datas)
		{
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// convertView is ignored; every call builds a new row.
			return Create(position);
		}

		public override LinearLayout Create(int position, LinearLayout rl = null)
		{
			if (rl == null)
			{
				rl = new LinearLayout(Context)
				{
					Orientation = Orientation.Horizontal
				};
			}
			else
			{
				rl.RemoveAllViews();
			}
			try
			{
                rl.SetPadding(0, 20, 0, 20);
				var iv0 = new ImageView(Context)
				{
					Id = 20003,
					LayoutParameters = new RelativeLayout.LayoutParams(50, 50)
				};
				iv0.SetScaleType(ImageView.ScaleType.FitXy);
				iv0.SetPadding(8, 8, 8, 8);
				if (string.IsNullOrWhiteSpace(ListViewAdapter.ListIcon))
				{
					iv0.SetImageResource(Resource.Drawable.DefaultPicture);
				}
				else
				{
					// Once the shared ListIcon file is available, the icon is enlarged to 150
					// pixels and shown from its local path.
					FileManage.Download(ListViewAdapter.ListIcon, (p) =>
					{
                        iv0.LayoutParameters = new RelativeLayout.LayoutParams(150, 150);
						iv0.SetImageURI(Android.Net.Uri.Parse(p));
					}, table: FileSqlTable.UploadFile);
				}
				rl.AddView(iv0);

				var rl2 = new LinearLayout(Context)
				{
					Id = 20002,
					Orientation = Orientation.Vertical,
                };
				TextView tv = null;
				int id = 20003;
				foreach (var fs in Common.CurrentPro.Fields[this.PageID].Values)
				{
					if (fs.IsShowGrid)
					{
						var txt = this.FormatText(position, fs, () =>
						{
							this.LoadImage(position, iv0, fs);
						});
						if (txt == null)
						{
							continue;
						}

                        // In single-row mode all fields go into one TextView, each followed by two
                        // spaces and prefixed with its name unless IsShowTag is set. Value x for
                        // field A and value y for a tag field give "A:x  y  ".
                        if (Common.CurrentPro.IsSingleRow)
						{
							if (tv == null)
							{
								tv = new TextView(Context)
								{
									Text = string.Empty,
									TextSize = Settings.FontSize3
								};
                                tv.SetTextColor(Color.Black);
								rl2.AddView(tv);
							}
							tv.Text = tv.Text + (fs.IsShowTag ? txt : fs.Name + ":" + txt) + "  ";
						}
						else
						{
							// Otherwise each field gets its own horizontal line, with ids counting
							// up from 20003.
							var ll = new LinearLayout(Context)
							{
								Id = id++,
								Orientation = Orientation.Horizontal
							};
							TextView tVew;
							if (!fs.IsShowTag)
							{
								tVew = new TextView(Context)
								{
									Text = fs.Name + ":",
									TextSize = Settings.FontSize3
								};
								tVew.SetTextColor(Color.Black);
								ll.AddView(tVew);


							}
							tVew = new TextView(Context)
							{
								Text = txt,
								TextSize = Settings.FontSize3
							};
							tVew.SetTextColor(Color.Black);
							ll.AddView(tVew);
							rl2.AddView(ll);
						}
					}
				}
                rl.AddView(rl2);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.ToString());
			}

			return rl;
		}
	}
}
