/*
 * Provides a base list adapter over rows held as string dictionaries, plus a ViewPager adapter
 * over a list of views. Subclasses override Create to draw a row, and both GetView and Update go
 * through it; Update redraws only the row at Position, and only when that row is on screen.
 * FormatText turns one field of a row into display text according to its control type. LoadImage
 * fills an ImageView from a URL or a stored file and caches the decoded bitmaps by field value.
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
	public class iBaseAdapter : BaseAdapter
	{
		public Activity Context;
		public int? Position;
		public List<Dictionary<string, string>> Datas;
		public string PageID;
		public ListView ListView;
		/// <summary>
		/// Keyed by the raw field value, so rows that share a value also share one bitmap for as
		/// long as the adapter lives.
		/// </summary>
		private Dictionary<string, Bitmap> _CacheBitmap = new Dictionary<string, Bitmap>();

		public iBaseAdapter(Activity c, string pageid, List<Dictionary<string, string>> datas)
		{
			this.Context = c;
			this.Datas = datas;
			this.PageID = pageid;
		}

		public virtual LinearLayout Create(int position, LinearLayout rl = null)
		{
			return null;
		}

		public virtual void Update()
		{
			if (!this.Position.HasValue)
			{
				return;
			}

			// Children are counted from the first visible row: with Position 12 and row 10 at the
			// top, the row is child 2. A row scrolled off screen gives no LinearLayout and is left
			// alone.
			var view = (ListView as ViewGroup).GetChildAt(this.Position.Value - ListView.FirstVisiblePosition);
			if (view is LinearLayout)
			{
				this.Create(this.Position.Value, view as LinearLayout);
			}
		}

		public override int Count
		{
			get
			{
				return this.Datas.Count;
			}
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			return 0;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			return this.Create(position);
		}

		/// <summary>
		/// 格式化
		/// </summary>
		/// <param name="position"></param>
		/// <param name="fs"></param>
		/// <param name="imgAct">图片栏位读取完毕后处理事件</param>
		/// <returns></returns>
		protected string FormatText(int position, FieldSettings fs, Action imgAct = null)
		{
			var map = this.Datas[position];
			string text;

			switch (fs.ControlType)
			{
				case ControlType.ComboBox:
				case ControlType.Selector:
				case ControlType.CustSelector:
					// Choice controls show the row's <field>_text value when it has one, and
					// otherwise the stored code.
					text = map.ContainsKey(fs.Field + "_text") ? map[fs.Field + "_text"] : map[fs.Field];
					break;
				case ControlType.DateField:
				case ControlType.DateField2:
					text = (map[fs.Field] ?? string.Empty);
					var format = fs.Format;
					if (string.IsNullOrWhiteSpace(format))
					{
						format = Settings.DateFormat;
					}

					DateTime dt;
					// A value that does not parse is tried once more as eight digits split into
					// yyyy/MM/dd. If both attempts fail, the raw text is shown.
					if (DateTime.TryParse(text, out dt) || (text.Length == 8 && DateTime.TryParse(text.Substring(0, 4) + "/" + text.Substring(4, 2) + "/" + text.Substring(6, 2), out dt)))
					{
						text = dt.ToString(format);
						if (fs.ControlType == ControlType.DateField2)
						{
							// For DateField2, the four-digit year in the formatted text is
							// replaced by the year minus 1911, so 2000 shows as 89.
							text = text.Replace(dt.ToString("yyyy"), (dt.AddYears(-1911).Year).ToString());
						}
					}
					break;
				case ControlType.DateText:
					text = map[fs.Field];
					if (!string.IsNullOrWhiteSpace(text))
					{
						if (DateTime.TryParse(text, out dt))
						{
							text = dt.ToString("yyyy/MM/dd HH:mm");
						}
					}
					break;
				case ControlType.Image:
					imgAct?.Invoke();
					// Returning null tells callers to skip this field; imgAct draws the image
					// instead.
					return null;
				case ControlType.MultiSelector:
					if (fs.Control == null)
					{
						// The selector is created once and kept on the shared FieldSettings. It is
						// then rebound to each row before that row's text is read.
						fs.Control = new Control.iMultiSelector(this.Context, fs);
					}
					var ms = ((Control.iMultiSelector)fs.Control);

					ms.BindDatas(map);
					text = ms.GetText(map[fs.Field]);
					break;
				default:
					text = map[fs.Field];
					break;

			}
			return text;
		}

		protected void LoadImage(int position, ImageView imageView, FieldSettings fs)
		{
			var map = this.Datas[position];
			var guid = map.ContainsKey(fs.Field) ? map[fs.Field] : null;
			// Sets the size on the existing LayoutParameters, which must already be assigned.
			imageView.LayoutParameters.Width = 180;
			imageView.LayoutParameters.Height = 180;
			if (string.IsNullOrWhiteSpace(guid))
			{
				imageView.SetImageResource(Resource.Drawable.DefaultPicture);
			}
			else
			{
				if (guid.ToLower().StartsWith("http"))
				{
					// 網址的圖片在背景下載，存入快取，不每次重畫都再下載
					if (this._CacheBitmap.ContainsKey(guid))
					{
						imageView.SetImageBitmap(this._CacheBitmap[guid]);
					}
					else
					{
						Handler handler = new Handler();
						// The fetch runs on the pool. The Handler was created on the calling
						// thread, so it brings the bitmap back to that thread to be shown and
						// cached.
						Common.ThreadPool(() =>
						{
							var bm = Common.GetImageBitmapFromUrl(guid);
							handler.Post(() =>
							{
								imageView.SetImageBitmap(bm);
								this._CacheBitmap[guid] = bm;
							});
						});
					}
				}
				else
				{
					if (this._CacheBitmap.ContainsKey(guid))
					{
						imageView.SetImageBitmap(this._CacheBitmap[guid]);
					}
					else
					{
						Handler handler = new Handler();
						FileManage.DownloadThumbnail(guid, (path) =>
						{
							var bm = Android.Graphics.BitmapFactory.DecodeFile(path);
							imageView.SetImageBitmap(bm);
							this._CacheBitmap[guid] = bm;
						}, null, handler);
					}
				}
			}
		}
	}

	internal class iPagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		public List<View> Items = new List<View>();
		public List<Button> Buttons = new List<Button>();

		public iPagerAdapter()
		{
		}



		public override int Count
		{
			get
			{
				return this.Items.Count;
			}
		}

		/// <summary>
		/// InstantiateItem returns the page view itself as its key, so a view matches only its own
		/// key.
		/// </summary>
		public override bool IsViewFromObject(View view, Java.Lang.Object @object)
		{
			return view == @object;
		}

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var view = this.Items[position];
			((Android.Support.V4.View.ViewPager)container).AddView(view);
			return view;
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			(container as Android.Support.V4.View.ViewPager).RemoveView(this.Items[position]);
		}
	}
}
