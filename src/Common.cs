using System;
using System.Collections.Generic;
using System.Linq;

using Android.OS;
using Android.Util;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Database;
using Android.Content.Res;
using Android.Locations;
using Android.Runtime;
using Android.Database.Sqlite;

using Java.Net;
using Java.Util;
using Newtonsoft.Json;
using ZXing.Mobile;
namespace TalreVio
{
	public class PageSettings
	{
		public ProgramSettings Parent;
		public string PageID, PageName, ClickSql, QuerySql;
		public ListType ListType;
		public PagePermission Permission = new PagePermission();

		/// <summary>
		/// 取得程式設定
		/// </summary>
		public static Dictionary<string, PageSettings> GetPageSettings(ProgramSettings pro)
		{
			var pageSettings = new Dictionary<string, PageSettings>();
			var list = OffLine.Check ? OffLine.GetPageSettings(pro.ProID) : DBHelper.GetDataList("SELECT * FROM dbo.Mobile_PageSettings WHERE ProID='{0}'", pro.ProID);

			foreach (var row in list)
			{
				var type = row["ListType"];
				var listType = ListType.Normal;
				if (!string.IsNullOrWhiteSpace(type))
				{
					listType = (ListType)Enum.Parse(typeof(ListType), type);
				}
				var setting = new PageSettings
				{
					Parent = pro,
					PageID = row["PageID"],
					PageName = row["PageName"],
					ClickSql = row["ClickSql"],
					QuerySql = row["QuerySql"],
					ListType = listType,
					Permission = new PagePermission(row["Permission"]),
				};
				pageSettings.Add(setting.PageID, setting);
			}
			return pageSettings;
		}

		
	}

	public class PagePermission
	{
		public bool AllowNew = true;
		public bool AllowEdit = true;
		public bool AllowDelete = true;

		public PagePermission()
		{
		}

		/// <summary>
		/// 設定PagePermission
		/// </summary>
		/// <param name="set">New,Edit,Delete,(Upload)</param>
		public PagePermission(string set)
		{
			var premission = (set ?? string.Empty).Split(',').ToList ();
			if (!premission.Contains("1"))
			{
				AllowNew = false;
			}
			if (!premission.Contains("2"))
			{
				AllowEdit = false;
			}
			if (!premission.Contains("3"))
			{
				AllowDelete = false;
			}
		}
	}

	public class Permission
	{
		protected Dictionary<string, string> _PerRow;
		public bool AllowRev = false;
		public bool AllowAdd { get; set; }

		public bool AllowUpd { get; set; }

		public bool AllowDel { get; set; }

		public ProgramSettings PS { get; set; }
		public Permission()
		{
		}

		public Permission(string Proid)
		{

			if (OffLine.Check)
			{
				_PerRow = OffLine.GetPermissions(Proid);

			}
			else
			{
				_PerRow = DBHelper.GetDataList("select * from fn_getUserProPermissions('{0}','{1}')", Common.UD.NO_USER, Proid)[0];
			}
				
			AllowAdd = (_PerRow["YN_ADD"] == "Y");
			AllowUpd = (_PerRow["YN_UPD"] == "Y");
			AllowDel = (_PerRow["YN_DEL"] == "Y");
			AllowRev = (_PerRow["YN_REV"] == "Y");


		}

		public static Permission GetPermission(string Proid, ProType proType)
		{

			if (proType == ProType.MasterDetail)
			{
				return new MasterDetailPermission(Proid);
			}
			else
			{
				return new Permission(Proid);
			}
		}



		public virtual void SetPermission(Button save, Button delete)
		{
			if (PS.State == DataState.Edit && !AllowUpd)
			{
				save.Visibility = ViewStates.Invisible;
			}
			else if (!AllowAdd && !AllowUpd)
			{
				save.Visibility = ViewStates.Invisible;
			}
			else
			{
				save.Visibility = ViewStates.Visible;

			}

			delete.Visibility = (AllowDel) ? ViewStates.Visible : ViewStates.Invisible;

			if (PS.State == DataState.Edit && !PS.PageSetting.Permission.AllowEdit)
			{
				save.Visibility = ViewStates.Invisible;
			}

			if (!PS.PageSetting.Permission.AllowDelete)
			{
				delete.Visibility = ViewStates.Invisible;
			}

		}


	}
	public class MasterDetailPermission : Permission
	{
		public bool AllowBodyAdd { get; set; }

		public bool AllowBodyUpd { get; set; }

		public bool AllowBodyDel { get; set; }

		public MasterDetailPermission() : base()
		{
		}

		public MasterDetailPermission(string Proid) : base(Proid)
		{

			AllowBodyAdd = (_PerRow["YN_DADD"] == "Y");
			AllowBodyUpd = (_PerRow["YN_DUPD"] == "Y");
			AllowBodyDel = (_PerRow["YN_DDEL"] == "Y");
		}


		public override void SetPermission(Button save, Button delete)
		{

			if (PS.PageID == "Head")
			{
				if (PS.State == DataState.Edit && !AllowUpd)
				{
					save.Visibility = ViewStates.Invisible;
				}
				else if (!AllowAdd && !AllowUpd)
				{
					save.Visibility = ViewStates.Invisible;
				}
				else
				{
					save.Visibility = ViewStates.Visible;

				}

				delete.Visibility = (AllowDel) ? ViewStates.Visible : ViewStates.Invisible;
			}
			else
			{
				if (PS.State == DataState.Edit && !AllowBodyUpd)
				{
					save.Visibility = ViewStates.Invisible;
				}
				else if (!AllowBodyAdd && !AllowBodyUpd)
				{
					save.Visibility = ViewStates.Invisible;
				}
				else
				{
					save.Visibility = ViewStates.Visible;

				}

				delete.Visibility = (AllowBodyDel) ? ViewStates.Visible : ViewStates.Invisible;

			}

			if (!PS.PageSetting.Permission.AllowEdit)
			{
				save.Visibility = ViewStates.Invisible;
			}

			if (!PS.PageSetting.Permission.AllowDelete)
			{
				delete.Visibility = ViewStates.Invisible;
			}

		}
	}

	public class Position : Java.Lang.Object, ILocationListener
	{
		Context Context;
		LocationManager locationManager;
		string provider = "network";
		List<Control.iControl> Controls = new List<Control.iControl>();
		public Action<double, double> Result;

		public Position()
		{
		}

		public void OpenProvider(Context c, Control.iControl con = null)
		{
			if(Context != c)
			{
				Context = c;
				Controls.Clear();
				if (locationManager != null) locationManager.Dispose();
				locationManager = null;
			}
			//檢查android 6.0 權限
			if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
			{
				Common.CheckPermission(c as Activity, Android.Manifest.Permission.AccessFineLocation);
				Common.CheckPermission(c as Activity, Android.Manifest.Permission.AccessCoarseLocation);
			}

			if (con != null)
			{
				Controls.Add(con);
			}

			if (locationManager == null)
			{
				locationManager = (LocationManager)Context.GetSystemService(Context.LocationService);
				provider = LocationManager.NetworkProvider;

				if (locationManager.AllProviders.Contains(provider))
				{
					locationManager.RequestLocationUpdates(provider, 3000, 10, this);
				}

				//在模擬器端 Network取不到,但Gps可以
				if (locationManager.GetLastKnownLocation(provider) == null)
				{
					provider = LocationManager.GpsProvider;
					if (locationManager.AllProviders.Contains(provider))
					{
						locationManager.RequestLocationUpdates(provider, 3000, 10, this);
					}
				}

			}

			UpdateLocation();
		}

		public void UpdateLocation(Location location = null)
		{
			if (location == null)
			{
				location = locationManager.GetLastKnownLocation(provider);
			}
			if (location == null)
			{
				return;
			}
			foreach (var con in Controls)
			{
				con.Value = location.Latitude.ToString() + "," + location.Longitude.ToString();
			}
			if (Result != null)
			{
				Result(location.Latitude, location.Longitude);
			}
		}

		public void OnLocationChanged(Location location)
		{
			UpdateLocation(location);
		}

		public void OnProviderDisabled(string provider)
		{
		}

		public void OnProviderEnabled(string provider)
		{
			UpdateLocation();
		}

		public void OnStatusChanged(string provider, [GeneratedEnum]  Availability status, Bundle extras)
		{
			UpdateLocation();
		}

		public void OpenGPS(Context context)
		{
			MessageBox.Show(context, string.Empty, "Please Open GPS", (s, e) =>
			   {
				   Intent GPSIntent = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");//直接開啟手機設定定位權限位置
				   context.StartActivity(GPSIntent);
				   var filter = new IntentFilter();
				   filter.AddAction("android.location.PROVIDERS_CHANGED");
				   context.RegisterReceiver(new GpsReceiver { Position = this }, filter);
			   });
		}

		public void RequestGPS()
		{
			//請開啟手機GPS
			bool isNetEnabled = locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
			bool isGPSEnabled = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
			if (!isNetEnabled && !isGPSEnabled)
			{
				OpenGPS(Context);
			}
		}
	}

	public class GpsReceiver : BroadcastReceiver
	{
		public Position Position;

		public override void OnReceive(Context context, Intent intent)
		{
			if (intent.Action != "android.location.PROVIDERS_CHANGED")
			{
				return;
			}
			LocationManager locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
			//檢測gps是否被開啟
			if (!locationManager.IsProviderEnabled(LocationManager.NetworkProvider) && !locationManager.IsProviderEnabled(LocationManager.GpsProvider))
			{
				return;
			}
			Position.OpenProvider(context);
		}
	}


	class QueryDialog : Dialog
	{
		public event iEventHandler Submit;

		public QueryDialog(Context context) : base(context)
		{
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RequestWindowFeature((int)WindowFeatures.NoTitle);
			RequestWindowFeature((int)WindowFeatures.Progress);
			Window.SetSoftInputMode(SoftInput.StateHidden);

			SetContentView(Resource.Layout.QueryDialog);
			var lpst = Window.Attributes;
			var displayMetrics = new DisplayMetrics();
			Window.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);

			var maxH = Convert.ToInt32(displayMetrics.HeightPixels * 0.8);
			var curH = Common.Dip2px(base.Context, Common.CurrentPro.QueryFields.Count * 50 + 150);

			lpst.Height = (curH > maxH) ? maxH : curH;
			lpst.Width = Convert.ToInt32(displayMetrics.WidthPixels * 0.9);


			var cls = FindViewById<Button>(Resource.Id.cls);
			cls.Click += (s, e) =>
			{
				Hide();
			};

			var sbmt = FindViewById<Button>(Resource.Id.sbmt);
			sbmt.Click += (s, e) =>
			{
				var QuerySql = new Dictionary<string,string>();
				foreach (var f in Common.CurrentPro.QueryFields.Values)
				{
					QuerySql.Add(f.Field, f.Control.Value);
				}
				try
				{
					string sql;
					if (Common.CurrentPro.ProType == ProType.Chart)
					{
						sql = ProgramSettings.FormatFieldSign(Common.CurrentPro.PageSettings["Chart"].QuerySql, QuerySql);
					}
					else
					{
						sql = HttpRequest.QuerySqlBuilder(Common.CurrentPro.ProID, "Head", JsonConvert.SerializeObject(QuerySql));
					}
					Submit?.Invoke(sql, null);
				}
				catch (Exception ex)
				{
					MessageBox.ShowError(base.Context, ex, "Query Submit");
				}
				Hide();
			};

			Common.CurrentPro.PageID = "Query";
			Common.CurrentPro.Fields["Query"] = Common.CurrentPro.QueryFields;
			Common.CurrentPro.BuildForm(FindViewById<LinearLayout>(Resource.Id.genFields), base.Context);
			foreach (var f in Common.CurrentPro.Fields["Query"].Values)
			{
				f.Control.Value = f.DefaultValue;
			}
		}

		void Build()
		{
			var content = FindViewById<LinearLayout>(Resource.Id.genFields);
			var capWidth = new LinearLayout.LayoutParams(150, ViewGroup.LayoutParams.MatchParent);

			LinearLayout.LayoutParams wrapMargin = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			wrapMargin.SetMargins(0, 10, 0, 0);

			var lp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 90);
			foreach (var f in Common.CurrentPro.QueryFields.Values)
			{

				if (!f.Visible)
				{
					f.Control = new Control.iTextBox(base.Context, f);
					f.Control.Value = f.DefaultValue;
				}
				else
				{
					var layout = new LinearLayout(base.Context);
					layout.LayoutParameters = wrapMargin;
					layout.Orientation = Orientation.Horizontal;

					var cap = new TextView(base.Context)
					{
						TextSize = 20,
						Text = f.Name,
						Gravity = GravityFlags.CenterVertical,
						LayoutParameters = capWidth,
					};
					cap.SetTextColor(Color.Black);
					cap.SetPadding(0, 0, 0, 5);
					layout.AddView(cap);

					Android.Views.View vie;
					switch (f.ControlType)
					{
						case ControlType.NumberField:
							vie = new Control.iNumberField(base.Context, f);
							vie.SetBackgroundResource(Resource.Drawable.textbox);
							break;

						case ControlType.DateField:
							vie = new Control.iDateField(base.Context, f);
							vie.SetBackgroundResource(Resource.Drawable.textbox);
							break;

						case ControlType.ComboBox:
							vie = new Control.iComboBox(base.Context, f);
							break;

						case ControlType.Selector:
							vie = new Control.iSelector(base.Context, f);
							vie.SetBackgroundResource(Resource.Drawable.textbox);
							break;

						case ControlType.CheckBox:
							vie = new Control.iCheckBox(base.Context, f);
							break;

						default:
							vie = new Control.iTextBox(base.Context, f);
							vie.SetBackgroundResource(Resource.Drawable.textbox);
							break;

					}

					if (vie.LayoutParameters == null)
					{
						vie.LayoutParameters = lp;
					}
					f.Control = vie as Control.iControl;

					layout.AddView(vie);
					content.AddView(layout);
				}
			}
		}

	}
}
