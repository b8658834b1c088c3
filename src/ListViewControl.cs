/*
 * Drives a ListView of row dictionaries, choosing the adapter, handling item clicks and loading
 * more rows as the user scrolls. Datas is one shared list: paging and refresh add to or clear that
 * list in place and then notify the adapter, so the adapter keeps the same list instance. Pages
 * hold 20 rows, and a page shorter than 20 ends paging. An item click publishes the chosen row
 * through Common.CurrentPro and then opens the activity that matches the program type.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TalreVio
{
	public class ListViewControl : ListControl
	{
		private ListView lv;

		public BaseAdapter Adapter;

		public ListViewControl(Activity context, View view, string pageid)
			: base(context, view, pageid)
		{
			this.lv = (ListView)view;

			lv.CacheColorHint = Color.Transparent;
		}

		/// <summary>
		/// Binds caller-supplied rows with no paging; null leaves the list without an adapter,
		/// while an empty list shows a message and still binds.
		/// </summary>
		public void Init(List<Dictionary<string, string>> datas,iListViewAdapterEventHandler ev, EventHandler<AdapterView.ItemClickEventArgs> ev2)
		{
			this.Datas = datas;
			this.HasMorePage = false;
			if (this.Datas == null)
			{
				return;
			}
			if (this.Datas.Count == 0)
			{
				MessageBox.Show(this._context, null, "没有匹配的数据", null);
			}

			// An empty page ID is passed here, unlike Bind, which uses this control's page.
			ListViewAdapter listViewAdapter = new ListViewAdapter(this._context, string.Empty, this.Datas);
			listViewAdapter.ListView = this.lv;

			listViewAdapter.Creating += ev;
			this.Adapter = listViewAdapter;
			this.lv.Adapter = this.Adapter;
			this.lv.ItemClick += ev2;
		}

		public override void Bind()
		{
			base.Bind();

			// Card pages use ListViewAdapter3; every other list type uses ListTableAdapter.
			if (Common.CurrentPro.PageSettings[_pageid].ListType == ListType.Card)
			{
				this.Adapter = new ListViewAdapter3(_context, _pageid, Datas) { ListView = lv };
			}
			else
			{
				this.Adapter = new ListTableAdapter(_context, _pageid, Datas) { ListView = lv };
			}

			this.lv.Adapter = this.Adapter;

			// -1 means no row has been laid out yet, so the scroll handler cannot ask for a page
			// and one is loaded directly.
			if (this.lv.LastVisiblePosition == -1)
			{
				if (HasMorePage)
				{
					LoadNextPage();
				}
			}

			this.lv.ItemClick += ListView_ItemClick;

			if (Paging)
				this.lv.ScrollStateChanged += lv_ScrollStateChanged;
		}

		private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// The position is stored both here and on the adapter before the shared CurrentPro
			// state is filled for the activity started below.
			_position = e.Position;
			(Adapter as iBaseAdapter).Position = e.Position;
			Common.CurrentPro.PageID = _pageid;
			Common.CurrentPro.State = DataState.Edit;
			Common.CurrentPro.Data = Datas[e.Position];

			// ClickSql has its field markers filled from the clicked row before it runs; any
			// failure is swallowed so navigation still happens.
			if (!string.IsNullOrEmpty(Common.CurrentPro.PageSetting.ClickSql))
			{
				try
				{
					string sql = ProgramSettings.FormatFieldSign(Common.CurrentPro.PageSetting.ClickSql, Common.CurrentPro.Data);
					DBHelper.ExecuteSql(sql);
					Aid.BadgeNumber(_context);
				}
				catch
				{ }
			}

			switch (Common.CurrentPro.ProType)
			{
				case ProType.ViewDetail:
				case ProType.MasterDetail2:
					// The "Body" page always opens EditActivity2, whatever the program type.
					_context.StartActivity(new Intent(_context, _pageid == "Body" ? typeof(EditActivity2) : typeof(ViewActivity)));
					break;
				case ProType.HtmlView:
					var intent = new Intent(_context, typeof(CommonActivity));
					intent.PutExtra("Type", "HtmlView");
					_context.StartActivity(intent);
					break;
				default:
					_context.StartActivity(new Intent(_context, _pageid == "Body" ? typeof(EditActivity2) : typeof(EditActivity1)));
					break;
			}

			// Highlights the clicked row and clears the previous row's highlight unless it is the
			// same view.
			e.View.SetBackgroundColor(Color.Argb(255, 240, 207, 158));
			if (_preView != null && _preView != e.View)
				_preView.SetBackgroundResource(0);

			_preView = e.View;
			OnAfterSelect(this);
		}

		public override void ReBind(bool refreshDatas = false)
		{
			base.ReBind();
			if (refreshDatas)
			{
				// Resets to page 1; exactly 20 rows means another page may exist, e.g. 20 leaves
				// paging on and 7 turns it off.
				var ds = DBHelper.Paging2(QuerySql, 20, _pageIndex = 1);

				HasMorePage = ds.Count == 20;

				this.Datas.Clear();
				foreach (Dictionary<string, string> dict in ds)
				{
					this.Datas.Add(dict);
				}
			}
			this.Adapter.NotifyDataSetChanged();
		}

		private void lv_ScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
		{
			if (this.Adapter == null)
			{
				return;
			}
			if (!this.HasMorePage)
			{
				return;
			}
			if (e.ScrollState != ScrollState.Idle)
			{
				return;
			}
			// Loads only when scrolling has stopped with the final row visible.
			if (e.View.LastVisiblePosition != e.View.Count - 1)
			{
				return;
			}
			this.LoadNextPage();
		}

		private void LoadNextPage()
		{
			// Pre-increment moves to the next page before fetching; a short page turns paging off,
			// and a full last page costs one further empty fetch.
			var ds = DBHelper.Paging2(QuerySql, 20, ++_pageIndex);
			if (ds.Count != 20)
			{
				HasMorePage = false;
			}

			foreach (Dictionary<string, string> dict in ds)
			{
				this.Datas.Add(dict);
			}

			this.Adapter.NotifyDataSetChanged();
		}

		public void Update()
		{
			if (this.Adapter == null)
			{
				return;
			}
			(this.Adapter as iBaseAdapter).Update();
		}
	}
}
