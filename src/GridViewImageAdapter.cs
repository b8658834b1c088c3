/*
 * Backs a GridView that pages through the device's images, most recently modified first, showing
 * each as a thumbnail with a checkbox. LoadImages appends up to 36 paths and media ids per call to
 * two parallel lists. GetView either builds a cell through Create or refreshes a recycled one. The
 * checkbox handlers keep SelectedPaths in step with the checked cells. Single is true from the
 * constructor, so checking one cell clears the list and unchecks every other checked cell created
 * so far.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.Provider;
using Android.Database;
using Android.Net;
using Android.Widget;
using Android.Util;
using Android.Views;

namespace TalreVio
{
	public class GridViewImageAdapter : BaseAdapter
	{
		/// <summary>
		/// Decoding options for thumbnails; InSampleSize 4 asks the decoder for a quarter of the
		/// full width and height.
		/// </summary>
		private Android.Graphics.BitmapFactory.Options Options = new Android.Graphics.BitmapFactory.Options()
		{
			InPurgeable = true,
			InSampleSize = 4
		};

		private Activity _act;
		private DisplayMetrics dm;
		public List<string> SelectedPaths { get; set; }
		private GridView _gv;
		private List<string> _paths = new List<string>();
		private List<int> _ids = new List<int>();
		/// <summary>
		/// Every checkbox ever created, so single mode can uncheck the others; an entry stays even
		/// when its cell is recycled.
		/// </summary>
		private List<CheckBox> _CheckBoxs = new List<CheckBox>();
		private bool Single { get; set; }
		/// <summary>
		/// Stays -1 until the first GetView works out the cell size.
		/// </summary>
		private int w = -1;
		private int h;
		/// <summary>
		/// The 1-based page to load next. LoadImages sets it to -1 after reading the last image,
		/// and from then on it returns without querying.
		/// </summary>
		public int Page { get; set; }
		private int pageLimit = 36;
		Android.OS.Handler handler = new Android.OS.Handler();

		private Android.Content.ContentResolver Resolver;

		public GridViewImageAdapter(Activity c, GridView gv)
		{
			this._act = c;
			this._gv = gv;
			this.Page = 1;
			this.SelectedPaths = new List<string>();
			this.Single = true;
			this.Resolver = this._act.ApplicationContext.ContentResolver;

			this.dm = new DisplayMetrics();
			this._act.WindowManager.DefaultDisplay.GetMetrics(dm);

			LoadImages();
		}

		public override int Count { get { return this._paths.Count; } }
		public override Java.Lang.Object GetItem(int position) { return null; }
		public override long GetItemId(int position) { return 0; }

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public void LoadImages()
		{
			try
			{
				if (this.Page < 1)
				{
					return;
				}
				string[] projection = { MediaStore.Images.Media.InterfaceConsts.Data, MediaStore.Images.Media.InterfaceConsts.Id };
				ICursor cursor = this._act.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, projection, null, null, "date_modified DESC");
				int column_index = cursor.GetColumnIndex(MediaStore.Images.Media.InterfaceConsts.Id);

				// Page p covers rows (p-1)*36 up to but not including p*36, so page 2 reads rows
				// 36 to 71. If the store holds 50 images, page 2 stops at 50 and marks the end.
				// Page is not advanced here.
				int start = (this.Page - 1) * this.pageLimit;
				int end = start + this.pageLimit;
				if (end >= cursor.Count)
				{
					end = cursor.Count;
					this.Page = -1;
				}
				for (int i = start; i < end; i++)
				{
					cursor.MoveToPosition(i);
					int id = cursor.GetInt(column_index);
					this._paths.Add(cursor.GetString(cursor.GetColumnIndex(MediaStore.Images.Media.InterfaceConsts.Data)));
					this._ids.Add(id);
				}
				cursor.Close();
			}
			catch (Exception e)
			{
				TalreVio.MessageBox.ShowError(this._act, e, "LoadImages:", null);
			}
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			RelativeLayout layout = null;
			try
			{
				if (this.w == -1)
				{
					// The cell side is the display width divided by the column count, minus 6
					// pixels; with 4 columns the display height is used instead. For example, 3
					// columns on a 1080-pixel-wide display give 354.
					this.w = (this._gv.NumColumns == 4 ? dm.HeightPixels : dm.WidthPixels) / this._gv.NumColumns - 6;
					this.h = (this._gv.NumColumns == 4 ? dm.HeightPixels : dm.WidthPixels) / this._gv.NumColumns - 6;
				}
				Android.Graphics.Bitmap bm = MediaStore.Images.Thumbnails.GetThumbnail(Resolver, _ids[position], ThumbnailKind.MiniKind, Options);

				if (convertView == null)
				{
					layout = Create(position, bm);
				}
				else
				{
					layout = (RelativeLayout)convertView;
					// A recycled cell keeps its old handler, so the new position goes into the Tag
					// before Checked is set. The handler that Checked fires then reads the right
					// path.
					layout.FindViewById<CheckBox>(20002).Tag = position;
					layout.FindViewById<CheckBox>(20002).Checked = this.SelectedPaths.Contains(this._paths[position]);
					layout.FindViewById<ImageView>(20001).SetImageBitmap(bm);
				}
			}
			catch (Exception ex)
			{
				TalreVio.MessageBox.ShowError(this._act, ex, "Error:", null);
			}
			return layout;
		}

		private RelativeLayout Create(int position, Android.Graphics.Bitmap bitmap)
		{
			CheckBox cb = null;
			RelativeLayout layout = new RelativeLayout(this._act);
			layout.Click += (s, e) =>
			{
				// Tapping anywhere on the cell toggles its checkbox, which runs the handler below;
				// cb is assigned later in this method.
				cb.Checked = !cb.Checked;
			};

			try
			{
				ImageView img = new ImageView(this._act)
				{
					Id = 20001,
					LayoutParameters = new GridView.LayoutParams(this.w, this.h)
				};
				img.SetScaleType(ImageView.ScaleType.CenterCrop);
				img.SetAdjustViewBounds(true);
				img.SetImageBitmap(bitmap);

				layout.AddView(img);

				RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);

				param.AddRule(Android.Widget.LayoutRules.AlignParentRight);
				param.SetMargins(0, Common.Dip2px(this._act, 10), Common.Dip2px(this._act, 10), 0);
				cb = new CheckBox(this._act) { Id = 20002, LayoutParameters = param, Tag = position };
				cb.LayoutParameters = param;
				cb.CheckedChange += (s, e) =>
				{
					if (cb.Checked)
					{
						// 单选时卷出画面的旧选择也取消; 重用的格子再勾选时不重复加入
						if (this.Single) { this.SelectedPaths.Clear(); }
						if (!this.SelectedPaths.Contains(this._paths[Convert.ToInt32(cb.Tag.ToString())]))
							this.SelectedPaths.Add(this._paths[Convert.ToInt32(cb.Tag.ToString())]);
					}
					else
					{
						this.SelectedPaths.Remove(this._paths[Convert.ToInt32(cb.Tag.ToString())]);

					}
					// Unchecking the other boxes fires their own handlers, which remove paths the
					// Clear above has already dropped.
					if (this.Single && cb.Checked)
					{
						foreach (var c in _CheckBoxs)
						{
							if (c != cb && c.Checked) { c.Checked = false; }
						}
					}
				};
				_CheckBoxs.Add(cb);
				layout.AddView(cb);
			}
			catch (Exception ex)
			{
				TalreVio.MessageBox.ShowError(this._act, ex, "Error:", null);
			}
			return layout;
		}

		/// <summary>
		/// Re-encodes image as JPEG and keeps lowering the quality until the data is at most 100 KB
		/// or quality 0 has been tried, then decodes the last result. The first pass inside the
		/// loop repeats quality 100, and each later pass is 10 lower.
		/// </summary>
		private Android.Graphics.Bitmap CompressImage(Android.Graphics.Bitmap image)
		{
			System.IO.MemoryStream baos = new System.IO.MemoryStream();
			image.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, baos);//质量压缩方法，这里100表示不压缩，把压缩后的数据存放到baos中
			int options = 100;
			while (baos.Length / 1024 > 100 && options >= 0)
			{							//循环判断如果压缩后图片是否大于100kb,大于继续压缩
				baos = new System.IO.MemoryStream();//重置baos即清空baos
				image.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, options, baos);//这里压缩options%，把压缩后的数据存放到baos中
				options -= 10;//每次都减少10
			}
			System.IO.MemoryStream isBm = new System.IO.MemoryStream(baos.ToArray());//把压缩后的数据baos存放到MemoryStream中
			Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeStream(isBm, null, null);//把MemoryStream数据生成图片
			return bitmap;
		}
	}
}
